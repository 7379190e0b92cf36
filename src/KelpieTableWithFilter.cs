/*
 * Shows a paged Fluent UI data grid of T rows fetched through IKelpieService and adds create, edit
 * and delete icons according to per-action authorization. OnInitializedAsync checks read
 * permission first; when it is refused, rendering shows only the Unauthorized fragment and the
 * other checks and column discovery are skipped. Otherwise the grid calls RefreshItemsAsync
 * whenever it needs data, which copies the sort choice into Filter and hands off to LoadData.
 * LoadData copies page index and size from the PaginationState shared with the paginator into
 * Filter, then stores the returned rows and total. Create, Update and Delete go through modals or
 * the service, show any error in a modal, and reload the current page on success.
 */
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Exceptions;
using Kelpie.Abstractions.Interfaces;
using Kelpie.Abstractions.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using com.evrivo.lib.BlazorComponents.Components.Buttons;
using com.evrivo.lib.BlazorComponents.Helpers;
using com.evrivo.lib.BlazorComponents.Models.Enums;
using ErrorHandler.Blazor.Extents;
using Hag.Modals.Extents;
using Kelpie.Blazor.Models;
using Ishtar.Modals.Abstractions.Interfaces;

namespace Kelpie.Blazor
{
    /// <summary>
    /// T needs a parameterless constructor because Create opens the form on a fresh new T().
    /// TFilter carries the page, size and ordering fields that this component writes before each
    /// read.
    /// </summary>
    public class KelpieTable<T, TFilter> : ComponentBase where T : class, IKelpieData, new() where TFilter : PaginationFilterData
    {
        [Inject] private IModalService ModalService { get; set; }
        [Inject] private IKelpieAuthorizationService KelpieAuthorizationService { get; set; }
        [Inject] private IKelpieService KelpieService { get; set; }
        
        [Parameter] public TFilter Filter { get; set; }
        
        /// <summary>
        /// Always starts with kelpie-table-container, so the caller's Class is added alongside it
        /// rather than replacing it.
        /// </summary>
        private string _class => new CssBuilder("kelpie-table-container")
            .AddClass(Class)
            .Build();
        
        [Parameter] public string? Class { get; set; }
        
        private string _style => Style;
        
        [Parameter] public string? Style { get; set; }

        /// <summary>
        /// The grid shows this while _loading is true, for example during the first fetch.
        /// </summary>
        [Parameter] public RenderFragment? LoadingContent { get; set; } = builder =>
        {
            builder.AddMarkupContent(0, "<div>Chargement . . .</div>");
        };
        
        /// <summary>
        /// Reads and writes _pagination.ItemsPerPage directly, so a parent value replaces the 25
        /// set in the initializer and is what LoadData sends as Filter.PageSize.
        /// </summary>
        [Parameter]
        public int PageSize
        {
            get => _pagination.ItemsPerPage;
            set => _pagination.ItemsPerPage = value;
        }
        
        [Parameter] public bool AutoFitColumns { get; set; } = false;
        
        [Parameter] public RenderFragment? Unauthorized { get; set; }

        private FluentDataGrid<T> dataGrid;
        private bool _loading = true;
        
        private readonly PaginationState _pagination = new()
        {
            ItemsPerPage = 25
        };
        private int _pageSize = 25;
        
        /// <summary>
        /// Null until the first successful LoadData, then replaced wholesale on each later load.
        /// </summary>
        private IQueryable<T> _page;
        private int _currentPage = 0;
        private int _total = 0;

        /// <summary>
        /// Empty until the read check passes, so an early render draws a grid with no property
        /// columns.
        /// </summary>
        private List<ColumnDefinition<T>> columns = new();

        /// <summary>
        /// Starts true so the first render, which can happen while OnInitializedAsync is still
        /// awaiting, shows the grid rather than Unauthorized.
        /// </summary>
        private bool _allowRead = true;
        private bool _allowCreate;
        private bool _allowUpdate;
        private bool _allowDelete;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning here means no grid is built, so RefreshItemsAsync is never triggered for a
            // user without read rights.
            if (!_allowRead)
            {
                builder.AddContent(0, Unauthorized);
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", _class);
            builder.AddAttribute(3, "style", _style);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "kelpie-table");
            builder.OpenComponent<FluentDataGrid<T>>(6);
            builder.AddComponentParameter(7, "Items", _page);
            builder.AddComponentParameter(8, "Pagination", _pagination);
            builder.AddComponentParameter(9, "Style", "height: auto");
            // The grid calls this when it needs rows, for example on a page change or a sort
            // click, and it fetches the current page from the service.
            builder.AddComponentParameter(10, "RefreshItems", new Func<GridItemsProviderRequest<T>, Task>(RefreshItemsAsync));
            builder.AddComponentParameter(11, "Loading", _loading);
            builder.AddComponentParameter(12, "LoadingContent", LoadingContent);
            builder.AddComponentParameter(13, "GenerateHeader", GenerateHeaderOption.Sticky);
            builder.AddComponentParameter(14, "AutoFit", AutoFitColumns);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderColumns);
            // Reload relies on this captured reference, so it works only after the grid has
            // rendered once.
            builder.AddComponentReferenceCapture(16, value => dataGrid = (FluentDataGrid<T>)value);
            builder.CloseComponent();
            builder.CloseElement();

            // The paginator shares _pagination with the grid, so moving to another page changes
            // CurrentPageIndex and the grid asks for a refresh.
            builder.OpenComponent<FluentPaginator>(17);
            builder.AddComponentParameter(18, "Class", "kelpie-table-paginator");
            builder.AddComponentParameter(19, "State", _pagination);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderColumns(RenderTreeBuilder builder)
        {
            foreach (ColumnDefinition<T> column in columns)
            {
                // Each column reads its cell through PropertyReader, which wraps the property
                // value in FormattableData so that column.Format can be applied to any property
                // type.
                builder.OpenComponent<PropertyColumn<T, FormattableData>>(0);
                builder.AddComponentParameter(1, "Title", column.Title);
                builder.AddComponentParameter(2, "Property", column.PropertyReader);
                // The sort key is the column's JSON property name; RefreshItemsAsync reads it back
                // as PropertyName. A column whose SortProperty is null has a blank name, and the
                // filter's ordering is left unchanged.
                builder.AddComponentParameter(3, "SortBy", new ColumnKeyGridSort<T>(column.SortProperty, null));
                builder.AddComponentParameter(4, "Format", column.Format);
                builder.AddComponentParameter(5, "Sortable", column.Sortable);
                builder.AddComponentParameter(6, "HeaderTooltip", column.Description);
                builder.AddComponentParameter(7, "Tooltip", true);
                builder.CloseComponent();
            }

            // The action column appears if any one of the three actions is allowed; each icon is
            // then enabled or disabled on its own by the Get*State methods.
            if (_allowCreate || _allowUpdate || _allowDelete)
            {
                builder.OpenComponent<TemplateColumn<T>>(8);
                builder.AddComponentParameter(9, "Align", Align.End);
                builder.AddComponentParameter(10, "Sortable", false);
                builder.AddComponentParameter(11, "Tooltip", false);
                // The add button sits in the column header, so there is one per grid and not one
                // per row.
                builder.AddAttribute(12, "HeaderCellItemTemplate", (RenderFragment<ColumnBase<T>>)RenderAddButton);
                builder.AddAttribute(13, "ChildContent", (RenderFragment<T>)RenderRowButtons);
                builder.CloseComponent();
            }
        }

        private RenderFragment RenderAddButton(ColumnBase<T> context)
        {
            return builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "kelpie-table-add-icon");
                builder.OpenComponent<CustomIcon>(2);
                builder.AddComponentParameter(3, "Title", "Ajouter");
                builder.AddComponentParameter(4, "Class", "fa fa-plus");
                builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(Create)));
                builder.AddComponentParameter(6, "State", GetCreateState());
                builder.CloseComponent();
                builder.CloseElement();
            };
        }

        private RenderFragment RenderRowButtons(T context)
        {
            return builder =>
            {
                builder.OpenComponent<CustomIcon>(0);
                builder.AddComponentParameter(1, "Title", "Editer");
                builder.AddComponentParameter(2, "Class", "fa fa-pencil");
                // The lambda captures this row's Id, so each row's edit and delete icons act on
                // their own item.
                builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(() => Update(context.Id))));
                builder.AddComponentParameter(4, "State", GetUpdateState());
                builder.CloseComponent();

                builder.OpenComponent<CustomIcon>(5);
                builder.AddComponentParameter(6, "Title", "Supprimer");
                builder.AddComponentParameter(7, "Class", "fa fa-trash");
                builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(() => Delete(context.Id))));
                builder.AddComponentParameter(9, "State", GetDeleteState());
                builder.CloseComponent();
            };
        }

        protected override async Task OnInitializedAsync()
        {
            
            // Read is checked first because a refusal makes the other three checks and the column
            // definitions pointless.
            AuthorizeResult readAuthorize = await KelpieAuthorizationService.Authorize<T, AllowReadAttribute>();
            _allowRead = readAuthorize.Success;
            
            if (!_allowRead)
            {
                return;
            }
            
            columns = ColumnDefinition<T>.GetDefinitions();
            
            AuthorizeResult createAuthorize = await KelpieAuthorizationService.Authorize<T, AllowCreateAttribute>();
            _allowCreate = createAuthorize.Success;
            
            AuthorizeResult updateAuthorize = await KelpieAuthorizationService.Authorize<T, AllowUpdateAttribute>();
            _allowUpdate = updateAuthorize.Success;
            
            AuthorizeResult deleteAuthorize = await KelpieAuthorizationService.Authorize<T, AllowDeleteAttribute>();
            _allowDelete = deleteAuthorize.Success;
        }
        
        public Task Reload()
        {
            // Asks the grid to refetch through RefreshItemsAsync, so the current Filter and page
            // are used again.
            return dataGrid.RefreshDataAsync(full: true);
        }

        private async Task RefreshItemsAsync(GridItemsProviderRequest<T> arg)
        {
            // Only the first sort property is used; any secondary sort the grid reports is
            // ignored.
            SortedProperty? sort = arg.GetSortByProperties().FirstOrDefault();

            // With no sort column, or a blank property name, Filter keeps whatever OrderedBy and
            // direction it already had, whether set earlier in the grid or by the caller.
            if (arg.SortByColumn is not null)
            {
                if (!string.IsNullOrWhiteSpace(sort?.PropertyName))
                {
                    Filter.OrderedBy = sort?.PropertyName;
                    Filter.IsOrderByDescending = sort?.Direction == SortDirection.Descending;
                }
            }
            
            await LoadData();
        }

        private async Task LoadData()
        {
            _loading = true;
            
            // CurrentPageIndex is zero-based, so viewing the third page sends CurrentPage 2.
            Filter.CurrentPage = _pagination.CurrentPageIndex;
            Filter.PageSize = _pagination.ItemsPerPage;

            PaginationContainer<T> data;
            try
            {
                data = await KelpieService.Read<T, TFilter>(Filter);
            }
            catch (ErrorHandler.Abstractions.ErrorDataException e)
            {
                // On a read error _loading is cleared and the old page stays in place.
                _loading = false;
                await ModalService.ShowError(e.CustomErrorData, "Une erreur est survenue");
                return;
            }

            // Replaced only after a successful read; on an error the return above leaves the
            // previous rows in place.
            _page = data.Datas.AsQueryable();

            // Lets the paginator compute the page count: a Total of 60 with 25 per page gives 3
            // pages.
            await _pagination.SetTotalItemCountAsync(data.Total);

            _loading = false;
            // InvokeAsync marshals the re-render onto the renderer's context, since this runs
            // after awaits started from grid callbacks and icon clicks.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Disabled rather than hidden, so the add icon keeps its place when create is refused.
        /// </summary>
        private EIconButtonState GetCreateState()
        {
            return _allowCreate ? EIconButtonState.Normal : EIconButtonState.Disabled;
        }
        
        private EIconButtonState GetUpdateState()
        {
            return _allowUpdate ? EIconButtonState.Normal : EIconButtonState.Disabled;
        }
        
        private EIconButtonState GetDeleteState()
        {
            return _allowDelete ? EIconButtonState.Normal : EIconButtonState.Disabled;
        }

        private async Task Create()
        {
            // A null result ends the method without calling the service or reloading.
            var item = await ModalService.ShowHagFormSmallModal("Edition", new T());

            if (item is null)
            {
                return;
            }

            try
            {
                await KelpieService.Create(item);
            }
            catch (ErrorHandler.Abstractions.ErrorDataException e)
            {
                await ModalService.ShowError(e.CustomErrorData, "Une erreur est survenue");
                return;
            }
            
            // Reloads using the current page index, so a newly created item shows only if it falls
            // on that page under the current ordering.
            await LoadData();
        }
        
        private async Task Update(string id)
        {
            T item;
            try
            {
                // The item is fetched again by id instead of reusing the row object, so the form
                // is filled from the service's copy.
                item = await KelpieService.Read<T>(id);
            }
            catch (ErrorHandler.Abstractions.ErrorDataException e)
            {
                await ModalService.ShowError(e.CustomErrorData, "Une erreur est survenue");
                return;
            }

            item = await ModalService.ShowHagFormSmallModal("Edition", item);

            if (item is null)
            {
                return;
            }

            try
            {
                // On an update error the method returns before LoadData, so the grid keeps showing
                // the old values.
                await KelpieService.Update(item);
            }
            catch (ErrorHandler.Abstractions.ErrorDataException e)
            {
                await ModalService.ShowError(e.CustomErrorData, "Une erreur est survenue");
                return;
            }
            
            await LoadData();
        }
        
        private async Task Delete(string id)
        {
            try
            {
                // If the service throws, the error modal is shown and the grid is not reloaded, so
                // the row remains visible.
                await KelpieService.Delete<T>(id);
            }
            catch (ErrorHandler.Abstractions.ErrorDataException e)
            {
                await ModalService.ShowError(e.CustomErrorData, "Une erreur est survenue");
                return;
            }
            
            // After a delete the same page index is requested again; if that was the last row on
            // the last page, the returned page may be empty.
            await LoadData();
        }
    }
}
