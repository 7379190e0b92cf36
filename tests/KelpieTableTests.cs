/*
 * Renders KelpieTable<Person> through TableTest, whose store holds P0 to P4 with Ids "0" to "4"
 * and ages 10 to 14. Each test clicks buttons and fills dialog fields, then checks the markup and
 * also what TestService recorded (Filter) or holds (Store). Gate holds a page read open, and Fail
 * makes one named service call throw ErrorDataException.
 */
using Bunit;
using Kelpie.Abstractions.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Xunit;

namespace Kelpie.Blazor.Tests;

/// <summary>
/// One test for each task of the table, then the rules and error paths that the tasks rest on.
/// </summary>
public class KelpieTableTests : TableTest
{
    [Fact]
    public void List_shows_the_columns_in_order_with_titles_tooltips_formats_and_the_page()
    {
        var table = Table();

        // Age has Order 1 and Nom has Order 2, so Age comes first even though Name is declared
        // first.
        Assert.Equal(["Age", "Nom"], table.FindAll("th .col-title-text").Select(t => t.TextContent));
        // Index 1 is Nom's header; its tooltip is the Column Description.
        Assert.Equal("Nom complet", table.FindAll("th .col-sort-button")[1].GetAttribute("title"));
        // The first cell is P0's age 10 with Format "000", giving "010".
        Assert.Equal("010", table.Find("tbody tr td").TextContent);
        // The default page size of 25 holds all five rows.
        Assert.Equal(["P0", "P1", "P2", "P3", "P4"], Names(table));
        Assert.Contains("5 lignes", table.Find(".summary").TextContent);
    }

    [Fact]
    public void List_shows_the_loading_content_while_reading_then_the_empty_content()
    {
        // The gate keeps the first page read pending, so the loading content stays up until
        // SetResult.
        Service.Gate = new TaskCompletionSource();
        // The rows are deleted straight from Store, so neither Fail nor Filter is involved; this
        // leaves the read with nothing to return.
        foreach (var id in new[] { "0", "1", "2", "3", "4" })
            Service.Store.Delete<Person>(id);
        var table = Table(p => p
            .Add(t => t.LoadingContent, (RenderFragment)(b => b.AddMarkupContent(0, "<i>lecture</i>")))
            .Add(t => t.EmptyContent, (RenderFragment)(b => b.AddMarkupContent(0, "<i>vide</i>"))));

        Assert.Contains("lecture", table.Markup);
        // Releasing the gate lets the read finish empty, so the empty content replaces the loading
        // content.
        table.InvokeAsync(() => Service.Gate.SetResult());
        table.WaitForAssertion(() => Assert.Contains("vide", table.Markup));
        Assert.DoesNotContain("lecture", table.Markup);
    }

    [Fact]
    public void Paging_moves_between_pages_of_PageSize_rows()
    {
        // With 3 rows a page, five rows make two pages: P0 to P2, then P3 and P4.
        var table = Table(p => p.Add(t => t.PageSize, 3));
        Assert.Equal(["P0", "P1", "P2"], Names(table));
        Assert.Contains("Page 1 / 2", table.Markup);

        table.Find("fluent-button[title='Go to next page']").Click();

        table.WaitForAssertion(() => Assert.Equal(["P3", "P4"], Names(table)));
        Assert.Contains("Page 2 / 2", table.Markup);
        // The second page is sent as the zero-based CurrentPage 1.
        Assert.Equal((1, 3), (Service.Filter!.CurrentPage, Service.Filter.PageSize));
    }

    [Fact]
    public void Paging_defaults_to_25_rows()
    {
        Table();
        // When no PageSize is given, the first read asks for page 0 of 25 rows.
        Assert.Equal((0, 25), (Service.Filter!.CurrentPage, Service.Filter.PageSize));
    }

    [Fact]
    public void Sorting_a_sortable_column_sends_its_json_name_then_descending()
    {
        var table = Table();
        // Age and Nom each get a sort button.
        Assert.Equal(2, table.FindAll("th .col-sort-button").Count);

        // Age names its JSON name as the attribute's constructor argument, Name as a named one.
        table.FindAll("th .col-sort-button")[0].Click();
        // The first click on Age sends "age", its JsonProperty name.
        table.WaitForAssertion(() => Assert.Equal("age", Service.Filter!.OrderedBy));

        table.FindAll("th .col-sort-button")[1].Click();
        // The first click on Nom sends "name" in ascending order.
        table.WaitForAssertion(() => Assert.Equal(("name", false), (Service.Filter!.OrderedBy, Service.Filter.IsOrderByDescending)));

        // A second click on the same column flips the order to descending, so the names run P4
        // down to P0.
        table.FindAll("th .col-sort-button")[1].Click();
        table.WaitForAssertion(() => Assert.Equal(["P4", "P3", "P2", "P1", "P0"], Names(table)));
        Assert.True(Service.Filter!.IsOrderByDescending);
    }

    [Fact]
    public void Create_sends_the_entered_item_and_reloads()
    {
        var table = Table();

        // Ajouter opens the empty form titled Edition, and Valider submits it.
        Click(table, "button", "Ajouter");
        Assert.Contains("Edition", Dialogs.Markup);
        Fill("Name", "Zoé");
        Fill("Age", "30");
        Dialog("Valider");

        table.WaitForAssertion(() => Assert.Contains("Zoé", Names(table)));
        Assert.Contains("6 lignes", table.Markup);
        // The new age 30 is shown with Format "000".
        Assert.Contains("030", table.Markup);
    }

    [Fact]
    public async Task Create_then_Fermer_creates_nothing()
    {
        var table = Table();

        Click(table, "button", "Ajouter");
        Fill("Name", "Zoé");
        Dialog("Fermer");

        Assert.DoesNotContain("Edition", Dialogs.Markup);
        // This reads Store directly, so Fail and Gate play no part; a Total of 5 means nothing was
        // added.
        Assert.Equal(5, (await Service.Store.Read<Person, PaginationFilterData>(new() { PageSize = 10 })).Total);
    }

    [Fact]
    public async Task Edit_opens_the_stored_row_updates_it_and_reloads()
    {
        var table = Table();

        // Index 1 is P1's row, Id "1".
        table.FindAll("button[title=Editer]")[1].Click();
        // The form opens filled with the stored row.
        Assert.Contains("value=\"P1\"", Dialogs.Markup);
        Fill("Name", "Paul");
        Dialog("Valider");

        table.WaitForAssertion(() => Assert.Equal("Paul", Names(table)[1]));
        // Store keeps JSON copies, so this shows what Update actually sent.
        Assert.Equal("Paul", (await Service.Store.Read<Person>("1")).Name);
    }

    [Fact]
    public async Task Edit_then_Fermer_changes_nothing()
    {
        var table = Table();

        table.FindAll("button[title=Editer]")[1].Click();
        Fill("Name", "Paul");
        Dialog("Fermer");

        // Fermer cancels the form, so no Update reaches the store.
        Assert.Equal("P1", (await Service.Store.Read<Person>("1")).Name);
        // The row also keeps its old name, so the edited object was not shown either.
        Assert.Equal("P1", Names(table)[1]);
    }

    [Fact]
    public void Delete_removes_the_row_and_reloads()
    {
        var table = Table();

        // Index 0 is P0's row, which is deleted at once.
        table.FindAll("button[title=Supprimer]")[0].Click();

        table.WaitForAssertion(() => Assert.Equal(["P1", "P2", "P3", "P4"], Names(table)));
        Assert.Contains("4 lignes", table.Markup);
    }

    [Fact]
    public void Validation_shows_the_messages_and_reopens_the_form_with_what_was_entered()
    {
        var table = Table();

        Click(table, "button", "Ajouter");
        // An empty Name breaks its Required rule, while Age 42 is valid.
        Fill("Name", "");
        Fill("Age", "42");
        Dialog("Valider");

        Dialogs.WaitForAssertion(() => Assert.Contains("Formulaire invalide", Dialogs.Markup));
        Assert.Contains("Le nom est requis", Dialogs.Markup);
        // Closing the error dialog brings the form back with what was typed, Age 42 included.
        Dialog("Close");

        Dialogs.WaitForAssertion(() => Assert.Contains("value=\"42\"", Dialogs.Markup));
        Fill("Name", "Zoé");
        Dialog("Valider");

        table.WaitForAssertion(() => Assert.Contains("Zoé", Names(table)));
    }

    [Fact]
    public void Validation_off_sends_an_invalid_entry_as_it_is()
    {
        // With validation off, the empty Name is not checked and is sent as it is.
        var table = Table(p => p.Add(t => t.ValidateForms, false));

        Click(table, "button", "Ajouter");
        Fill("Age", "42");
        Dialog("Valider");

        // Six rows show that the item without a name was created.
        table.WaitForAssertion(() => Assert.Contains("6 lignes", table.Markup));
        Assert.DoesNotContain("Formulaire invalide", Dialogs.Markup);
    }

    /// <summary>
    /// Each case names the call that TestService.Check makes throw.
    /// </summary>
    [Theory]
    [InlineData("page")]
    [InlineData("create")]
    [InlineData("row")]
    [InlineData("update")]
    [InlineData("delete")]
    public void A_service_error_shows_its_message_and_the_page_stays_usable(string call)
    {
        var table = Table();
        // Fail is set after the first render, so the initial read succeeds.
        Service.Fail = call;

        switch (call)
        {
            // The page case needs a new read, so it calls Reload.
            case "page": table.InvokeAsync(() => table.Instance.Reload()); break;
            case "create": Click(table, "button", "Ajouter"); Fill("Name", "Zoé"); Dialog("Valider"); break;
            case "delete": table.FindAll("button[title=Supprimer]")[0].Click(); break;
            // The row case fails when Editer reads the stored row; the update case passes that
            // read and fails on Valider.
            default: table.FindAll("button[title=Editer]")[0].Click(); if (call == "update") Dialog("Valider"); break;
        }

        Dialogs.WaitForAssertion(() => Assert.Contains("Une erreur est survenue", Dialogs.Markup));
        // The dialog shows the exception's CustomErrorData message, "Panne " plus the call.
        Assert.Contains("Panne " + call, Dialogs.Markup);
        Dialog("Close");
        // Clearing Fail lets the next delete through, which shows the table still responds.
        Service.Fail = null;
        // The table re-renders when the failed call ends, so the row is found and clicked in one step.
        table.InvokeAsync(() => table.FindAll("button[title=Supprimer]")[4].Click());
        // Deleting index 4 removes P4. The rest being exactly P0 to P3 shows the failed call
        // changed no row.
        table.WaitForAssertion(() => Assert.Equal(["P0", "P1", "P2", "P3"], Names(table)));
    }

    [Fact]
    public void Rights_without_read_show_only_the_unauthorized_content()
    {
        // Secret has no AllowRead, so only the Unauthorized fragment is rendered.
        var table = Render<KelpieTable<Secret>>(p => p.Add(t => t.Unauthorized, (RenderFragment)(b => b.AddContent(0, "Interdit"))));

        Assert.Equal("Interdit", table.Markup);
        // Filter stays null, so no page read was sent.
        Assert.Null(Service.Filter);
    }

    [Fact]
    public void Rights_disable_the_buttons_that_the_class_lacks()
    {
        // Visitor has only AllowRead and AllowCreate; a stored row is needed for its row buttons
        // to exist.
        Service.Store.Create(new Visitor { Id = "v" });
        var table = Render<KelpieTable<Visitor>>();

        Assert.False(table.Find("button[title=Ajouter]").HasAttribute("disabled"));
        Assert.True(table.Find("button[title=Editer]").HasAttribute("disabled"));
        Assert.True(table.Find("button[title=Supprimer]").HasAttribute("disabled"));
    }

    [Theory]
    [InlineData(DataGridSelectMode.Single, new[] { "1" })]
    [InlineData(DataGridSelectMode.Multiple, new[] { "0", "1" })]
    public void Row_selection_binds_the_clicked_rows_and_marks_them(DataGridSelectMode mode, string[] expected)
    {
        // A bound selection may start null.
        IEnumerable<Person>? selected = mode == DataGridSelectMode.Single ? null : [];
        // Records each (item, selected) pair that OnSelect raises.
        var events = new List<(Person, bool)>();
        var table = Table(p => p
            .Add(t => t.EnableRowSelection, true)
            .Add(t => t.DataGridSelectMode, mode)
            .Bind(t => t.SelectedItems, selected!, s => selected = s)
            .Add(t => t.OnSelect, (Action<(Person, bool)>)events.Add));

        // Clicks P0 and then P1: Single mode keeps only the last click, Id "1", while Multiple
        // keeps both.
        table.FindAll("tbody tr")[0].Click();
        table.FindAll("tbody tr")[1].Click();

        Assert.Equal(expected, selected!.Select(p => p.Id));
        // The last event is P1 being selected in either mode.
        Assert.Equal(("1", true), (events[^1].Item1.Id, events[^1].Item2));
        // Each selected row carries the kelpie-table-row-select class.
        Assert.Equal(expected.Length, table.FindAll("tr.kelpie-table-row-select").Count);
    }

    [Fact]
    public void Appearance_parameters_reach_the_grid_and_the_paginator()
    {
        var table = Table(p => p
            .Add(t => t.Class, "mine")
            .Add(t => t.Style, "color: red")
            .Add(t => t.DisplayMode, DataGridDisplayMode.Table)
            .Add(t => t.ShowHover, false)
            .Add(t => t.Disabled, true)
            .Add(t => t.RowClass, p => "row-" + p.Id)
            .Add(t => t.PaginationSummaryTemplate, s => b => b.AddContent(0, $"{s.TotalItemCount} personnes"))
            .Add(t => t.PaginationTextTemplate, s => b => b.AddContent(0, $"p{s.CurrentPageIndex}")));

        // The Class value is added to the container's own class.
        var container = table.Find("div.kelpie-table-container.mine");
        Assert.Equal("color: red", container.GetAttribute("style"));
        // In Table display mode, the table element has no "grid" class.
        Assert.DoesNotContain("grid", table.Find("table").ClassList);
        Assert.Empty(table.FindAll("tr.hover"));
        // RowClass on the row with Id "3" gives "row-3".
        Assert.NotNull(table.Find("tbody tr.row-3"));
        Assert.Contains("5 personnes", table.Markup);
        // The text template receives the zero-based page index, 0 here.
        Assert.Contains("p0", table.Find(".pagination-text").TextContent);
        // Disabled turns off every paginator navigation button.
        Assert.All(table.FindAll(".paginator-nav fluent-button"), b => Assert.True(b.HasAttribute("disabled")));
    }

    [Fact]
    public void Reload_reads_the_current_page_again()
    {
        var table = Table();
        // P9 is added to Store after the first render, so only a new read can bring it onto the
        // page.
        Service.Store.Create(new Person { Id = "9", Name = "P9" });

        table.InvokeAsync(() => table.Instance.Reload());

        table.WaitForAssertion(() => Assert.Contains("P9", Names(table)));
    }
}
