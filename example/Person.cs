/*
 * A record type that the table can show, create, edit and delete: Name is required, sortable and
 * goes by the JSON name "name", and Age has a two-digit format.
 */
using System.ComponentModel.DataAnnotations;
using Doppelganger.Validator.Abstractions;
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Interfaces;
using Newtonsoft.Json;

namespace Example;

[AllowRead, AllowCreate, AllowUpdate, AllowDelete]
public class Person : IKelpieData, IValidable
{
    public string Id { get; set; } = "";

    [Column(Title = "Nom", Description = "Nom et prénom", Order = 1), RestCrudSort, JsonProperty(PropertyName = "name")]
    [Required(ErrorMessage = "Le nom est requis")]
    public string Name { get; set; } = "";

    /// <summary>
    /// With Format "00", an age of 7 is shown as "07".
    /// </summary>
    [Column(Title = "Âge", Description = "En années", Format = "00", Order = 2)]
    public int Age { get; set; }
}
