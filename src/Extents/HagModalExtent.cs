/*
 * Shows an editing form modal and reopens it with the returned object for as long as that object
 * fails validation, showing the errors each time. Objects that do not implement IValidable, and
 * null results, are returned straight after the first showing.
 */
using Doppelganger.Validator.Abstractions;
using Doppelganger.Validator.Blazor.Extents;
using Doppelganger.Validator.Extents;
using Hag.Modals.Extents;
using Ishtar.Modals.Abstractions.Interfaces;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;


namespace Kelpie.Blazor.Extents
{
    internal static class HagModalExtent
    {
        internal static async Task<T?> ShowHagFormSmallModalWithValidation<T>(this IModalService modalService, T data) where T : class, new()
        {
            List<ValidationResult> results;
            do
            {
                // Reset on each pass so errors from the previous attempt cannot keep the loop
                // running.
                results = [];
                // Each pass passes in the object returned by the last one, so the user's edits
                // carry over between attempts.
                data = await modalService.ShowHagFormSmallModal("Edition",data , false, "Valider", "Fermer");

                // A null result also matches this pattern, so it returns here at once.
                if (data is not IValidable objectToValidate)
                    return data;
                objectToValidate.TryValidate(ref results);
                if (results.Count != 0)
                    await modalService.ShowError(results, "Formulaire invalide");
            } while (data != null && results.Count != 0);
            return data;
        }
    }
}
