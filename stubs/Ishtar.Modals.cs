// Stand-in for the Ishtar.Modals library: the modal service, built on FluentUI's IDialogService.
using Microsoft.FluentUI.AspNetCore.Components;

namespace Ishtar.Modals.Abstractions.Interfaces
{
    public interface IModalService
    {
        /// <summary>
        /// Shows the dialog TDialog on the content and returns once it is closed.
        /// </summary>
        Task<DialogResult> Show<TDialog>(object content, string title) where TDialog : IDialogContentComponent;

        /// <summary>
        /// Shows an error message and returns once it is closed.
        /// </summary>
        Task ShowMessage(string message, string title);
    }

    public class ModalService(IDialogService dialogService) : IModalService
    {
        public async Task<DialogResult> Show<TDialog>(object content, string title) where TDialog : IDialogContentComponent
        {
            var parameters = new DialogParameters { Title = title, Width = "400px", PreventDismissOnOverlayClick = true };
            return await (await dialogService.ShowDialogAsync<TDialog>(content, parameters)).Result;
        }

        public async Task ShowMessage(string message, string title)
        {
            await (await dialogService.ShowErrorAsync(message, title)).Result;
        }
    }
}
