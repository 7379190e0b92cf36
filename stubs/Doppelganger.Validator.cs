// Stand-in for the Doppelganger.Validator libraries: DataAnnotations validation and its error dialog.
using System.ComponentModel.DataAnnotations;
using Doppelganger.Validator.Abstractions;
using Ishtar.Modals.Abstractions.Interfaces;

namespace Doppelganger.Validator.Abstractions
{
    /// <summary>
    /// Data that validates itself through its DataAnnotations.
    /// </summary>
    public interface IValidable { }
}

namespace Doppelganger.Validator.Extents
{
    public static class ValidableExtents
    {
        public static bool TryValidate(this IValidable validable, ref List<ValidationResult> results)
        {
            return System.ComponentModel.DataAnnotations.Validator.TryValidateObject(validable, new ValidationContext(validable), results, true);
        }
    }
}

namespace Doppelganger.Validator.Blazor.Extents
{
    public static class ValidationModalExtents
    {
        public static Task ShowError(this IModalService modalService, List<ValidationResult> results, string title)
        {
            return modalService.ShowMessage(string.Join("\n", results.Select(r => r.ErrorMessage)), title);
        }
    }
}
