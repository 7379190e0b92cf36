// Stand-in for the ErrorHandler libraries: the error a data service throws, and its dialog.
using ErrorHandler.Abstractions;
using Ishtar.Modals.Abstractions.Interfaces;

namespace ErrorHandler.Abstractions
{
    public class CustomErrorData
    {
        public string Message { get; set; } = "";
    }

    public class ErrorDataException(CustomErrorData customErrorData) : Exception(customErrorData.Message)
    {
        public CustomErrorData CustomErrorData { get; } = customErrorData;
    }
}

namespace ErrorHandler.Blazor.Extents
{
    public static class ErrorModalExtents
    {
        public static Task ShowError(this IModalService modalService, CustomErrorData error, string title)
        {
            return modalService.ShowMessage(error.Message, title);
        }
    }
}
