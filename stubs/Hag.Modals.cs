// Stand-in for the Hag.Modals library: a small form dialog on the public writable properties of a class.
using Ishtar.Modals.Abstractions.Interfaces;
using Microsoft.FluentUI.AspNetCore.Components;

namespace Hag.Modals.Extents
{
    /// <summary>
    /// What the form dialog shows: the data and the texts of its buttons.
    /// </summary>
    public record HagForm<T>(T Data, bool ReadOnly, string ConfirmButtonText, string CancelButtonText);

    public static class HagModalExtents
    {
        /// <summary>
        /// Returns the data with what was entered, or null when the form is cancelled or closed.
        /// </summary>
        public static async Task<T?> ShowHagFormSmallModal<T>(this IModalService modalService, string title, T data,
            bool readOnly = false, string confirmButtonText = "Valider", string cancelButtonText = "Fermer") where T : class
        {
            DialogResult result = await modalService.Show<HagFormSmallModal<T>>(
                new HagForm<T>(data, readOnly, confirmButtonText, cancelButtonText), title);
            return result.Cancelled ? null : (T?)result.Data;
        }
    }
}
