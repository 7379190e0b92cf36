/*
 * Provides the test data classes and the base class for the table tests. Person has every right,
 * Visitor can only read and create, and Secret cannot read. TestService wraps
 * InMemoryKelpieService: it records the last page filter, can hold page reads behind a gate and
 * can make one named call fail. TableTest registers the same services as the example app, renders
 * a dialog provider, seeds five people, and offers helpers that find rows, click by text and fill
 * form fields by their label.
 */
using AngleSharp.Dom;
using Bunit;
using Doppelganger.Validator.Abstractions;
using ErrorHandler.Abstractions;
using Humbaba.Authorization.Services;
using Ishtar.Modals.Abstractions.Interfaces;
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Interfaces;
using Kelpie.Abstractions.Models;
using Kelpie.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Kelpie.Blazor.Tests;

[AllowRead, AllowCreate, AllowUpdate, AllowDelete]
public class Person : IKelpieData, IValidable
{
    public string Id { get; set; } = "";

    /// <summary>
    /// Nom comes second by Order, and its sort key "name" is set through the named PropertyName.
    /// </summary>
    [Column(Title = "Nom", Description = "Nom complet", Order = 2), RestCrudSort, JsonProperty(PropertyName = "name")]
    [Required(ErrorMessage = "Le nom est requis")]
    public string Name { get; set; } = "";

    /// <summary>
    /// Age has Order 1, so it is shown first, and Format "000" turns 10 into "010".
    /// </summary>
    [Column(Title = "Age", Format = "000", Order = 1), RestCrudSort, JsonProperty("age")]
    public int Age { get; set; }
}

[AllowRead, AllowCreate]
public class Visitor : IKelpieData
{
    public string Id { get; set; } = "";
}

[AllowCreate, AllowUpdate, AllowDelete]
public class Secret : IKelpieData
{
    public string Id { get; set; } = "";
}

/// <summary>
/// The in-memory service, with a gate that holds page reads and a call that fails.
/// </summary>
public class TestService : IKelpieService
{
    public InMemoryKelpieService Store { get; } = new();
    /// <summary>
    /// Null until the first page read; it is set before the gate and the failure check, so a read
    /// that fails is still recorded.
    /// </summary>
    public PaginationFilterData? Filter { get; private set; }
    public TaskCompletionSource? Gate { get; set; }
    /// <summary>
    /// The call that throws ErrorDataException: page, create, row, update or delete.
    /// </summary>
    public string? Fail { get; set; }

    private void Check(string call)
    {
        if (Fail == call)
            throw new ErrorDataException(new CustomErrorData { Message = "Panne " + call });
    }

    public async Task<PaginationContainer<T>> Read<T, TFilter>(TFilter filter, CancellationToken cancellationToken = default)
        where T : class, IKelpieData where TFilter : PaginationFilterData
    {
        Filter = filter;
        // The read waits here until the test completes the gate.
        if (Gate is not null)
            await Gate.Task;
        // The failure check runs after the gate, so a held read can still fail once released.
        Check("page");
        return await Store.Read<T, TFilter>(filter, cancellationToken);
    }

    public Task<T> Read<T>(string id) where T : class, IKelpieData { Check("row"); return Store.Read<T>(id); }
    public Task Create<T>(T data) where T : class, IKelpieData { Check("create"); return Store.Create(data); }
    public Task Update<T>(T data) where T : class, IKelpieData { Check("update"); return Store.Update(data); }
    public Task Delete<T>(string id) where T : class, IKelpieData { Check("delete"); return Store.Delete<T>(id); }
}

/// <summary>
/// Renders the table as a page does: FluentUI, the example's services and a dialog provider.
/// </summary>
public abstract class TableTest : BunitContext
{
    protected TestService Service { get; } = new();
    protected IRenderedComponent<FluentDialogProvider> Dialogs { get; }

    protected TableTest()
    {
        // In loose mode, JS calls that the test has not set up return default values instead of
        // throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddFluentUIComponents();
        Services.AddSingleton<IKelpieService>(Service);
        Services.AddSingleton<IHumbabaAuthorizationService, HumbabaAuthorizationService>();
        Services.AddScoped<IModalService, ModalService>();
        // Dialogs opened through ModalService appear in this provider's markup, which Fill and
        // Dialog search.
        Dialogs = Render<FluentDialogProvider>();
        // The Ids are given explicitly so that tests can read rows back by "0" to "4"; Create
        // keeps an Id that is already set.
        for (int i = 0; i < 5; i++)
            Service.Store.Create(new Person { Id = i.ToString(), Name = "P" + i, Age = 10 + i });
    }

    protected IRenderedComponent<KelpieTable<Person>> Table(Action<ComponentParameterCollectionBuilder<KelpieTable<Person>>>? parameters = null)
    {
        // With no parameters, the table is rendered with an empty builder.
        return Render(parameters ?? (_ => { }));
    }

    /// <summary>
    /// The Nom cell of each row, in order.
    /// </summary>
    protected static string[] Names(IRenderedComponent<KelpieTable<Person>> table)
    {
        // [^2] counts from the end of the row and takes the cell before the last one.
        return table.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td")[^2].TextContent).ToArray();
    }

    protected static void Click<TComponent>(IRenderedComponent<TComponent> component, string selector, string text) where TComponent : Microsoft.AspNetCore.Components.IComponent
    {
        // Trim ignores whitespace around the text, and First throws when no element matches.
        component.FindAll(selector).First(e => e.TextContent.Trim() == text).Click();
    }

    protected void Fill(string label, string value)
    {
        // The label's for attribute holds the id of its text field, and Change sets the value as
        // if it had been typed.
        IElement field = Dialogs.FindAll("label").First(l => l.TextContent.Trim() == label);
        Dialogs.Find($"fluent-text-field#{field.GetAttribute("for")}").Change(value);
    }

    protected void Dialog(string button)
    {
        // Clicks a dialog button by its text, such as Valider, Fermer or Close.
        Click(Dialogs, "fluent-button", button);
    }
}
