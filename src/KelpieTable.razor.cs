using Ishtar.Modals.Abstractions.Interfaces;
using Hag.Modals.Extents;
using Humbaba.Authorization.Services;
using Kelpie.Abstractions.Attributes;
using Kelpie.Abstractions.Interfaces;
using Kelpie.Abstractions.Models;
using Kelpie.Blazor.Extents;
using Kelpie.Blazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using ErrorHandler.Abstractions;
using ErrorHandler.Blazor.Extents;
using com.evrivo.lib.BlazorComponents.Helpers;
using com.evrivo.lib.BlazorComponents.Models.Enums;

namespace Kelpie.Blazor
{
    public partial class KelpieTable<T> : ComponentBase
        where T : class, IKelpieData, new()
    {
        #region injections

        [Inject]
        private IModalService ModalService { get; set; }

        [Inject]
        private IHumbabaAuthorizationService HumbabaAuthorizationService { get; set; }

        [Inject]
        private IKelpieService KelpieService { get; set; }

        #endregion

        #region parameters

        /// <summary>
        /// Classe CSS à appliquer au composant
        /// </summary>
        [Parameter]
        public string? Class { get; set; }

        /// <summary>
        /// Style CSS à appliquer au composant
        /// </summary>
        [Parameter]
        public string? Style { get; set; }

        /// <summary>
        /// Nombre d'éléments par page pour la pagination
        /// </summary>
        [Parameter]
        public int PageSize
        {
            // PageSize reads and writes the paginator directly, so a value set by the parent takes
            // effect on the next load through LoadData.
            get => _pagination.ItemsPerPage;
            set => _pagination.ItemsPerPage = value;
        }

        /// <summary>
        /// Redimensionne les colonnes du tableau pour remplir l'espace disponible.
        /// </summary>
        /// <remarks>
        /// Lorsque la valeur est <see langword="true"/>, les colonnes du tableau sont ajustées automatiquement
        /// pour occuper l'espace horizontal disponible dans le conteneur. Utile en cas de trop nombreuses colonnes
        /// </remarks>
        [Parameter]
        public bool AutoFitColumns { get; set; }

        /// <summary>
        /// Affiche un contenu spécifié lorsque l'utilisateur n'est pas autorisé à accéder à la donnée
        /// </summary>
        [Parameter]
        public RenderFragment? Unauthorized { get; set; }

        /// <summary>
        /// Mode d'affichage de la grille. <br /> 
        /// </summary>
        /// <remarks>
        /// Grid : Utilise une grille HTML native ce qui permet des contenus plus riches (boutons, templates).<br />
        /// Table : Rendu en élément HTML table, souvent plus léger et compatible avec certains outils (exports), <br />
        /// mais moins flexible pour des ajouter de boutons dans les cellules
        /// </remarks>
        [Parameter]
        public DataGridDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Indique si la grille est désactivée. Lorsque la valeur est <see langword="true"/>,
        /// la grille est en lecture seule et l'utilisateur ne peut pas interagir avec elle.
        /// </summary>
        /// <remarks>
        /// Il est préférable de ne pas utiliser cette parametre, pour des raison d'accessibilté.
        /// Utilisez plutot le mode lecture seule dans le cadre de requetes client.
        /// Les requetes Kelpie sont prévues pour le serveur, utile pour afficher un élement désactiver.
        /// </remarks>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Méthode de callback utilisée pour générer ou personnaliser les classes CSS applicables à une ligne de grille.
        /// </summary>
        /// <remarks>
        /// Kelpie utilise cette propriété en interne.<br />
        /// Permet de controler les classes par items
        /// </remarks>
        /// <example>
        /// RowClass = item => item.IsSelected ? "highlight-row" : ""
        /// </example>
        [Parameter]
        public Func<T, string>? RowClass { get; set; }

        /// <summary>
        /// Indique si l'utilisateur peut sélectionner une ou plusieurs ligne du tableau
        /// </summary>
        [Parameter]
        public bool EnableRowSelection { get; set; }

        /// <summary>
        /// Elements actuellement selectionnnées
        /// </summary>
        private IEnumerable<T> BoundSelectedItems
        {
            // A null SelectedItems set by the parent is read as an empty selection here.
            get => SelectedItems ?? [];
            // Writing here updates the local value first and then notifies the parent. The
            // callback is not awaited, so the parent may handle the change after rendering
            // continues.
            set
            {
                SelectedItems = value;
                SelectedItemsChanged.InvokeAsync(SelectedItems);
            }
        }

        /// <summary>
        /// Événement déclenché lorsque la sélection d'éléments change 
        /// </summary>
        [Parameter]
        public EventCallback<IEnumerable<T>> SelectedItemsChanged { get; set; }

        /// <summary>
        /// Evenement qui se declenche lorsque la ligne est selectionnée ou déselectionnée 
        /// </summary>
        [Parameter]
        public EventCallback<(T element, bool selected)> OnSelect { get; set; }

        /// <summary>
        /// Mode de sélection des lignes de la colonne Select
        /// </summary>
        [Parameter]
        public DataGridSelectMode DataGridSelectMode { get; set; }

        /// <summary>
        /// Lorsque la valeur est <see langword="true"/>, l'utilisateur peut sélectionner une ou plusieurs ligne du tableau
        /// en cliquant dans une zone choisie sur la cellule de la ligne. Sinon, l'utilisateur peut uniquement sélectionner
        /// la ligne en cliquant directement dans la cellule de sélection.
        /// </summary>
        [Parameter]
        public bool SelectColumnSelectFromEntireRow { get; set; } = true;

        /// <summary>
        /// Valeur de largeur de la colonne Select
        /// </summary>
        [Parameter]
        public string SelectColumnWidth { get; set; } = "0";

        /// <summary>
        /// Template pour le checkbox dans l'entête de la colonne Select
        /// </summary>
        [Parameter]
        public RenderFragment<SelectAllTemplateArgs>? SelectAllTemplate { get; set; } = _ => null;

        /// <summary>
        /// <inheritdoc cref="KelpieTable{T}.SelectAllTemplate"/>
        /// </summary>
        [Parameter]
        public RenderFragment<T>? SelectColumnTemplate { get; set; } = _ => null;

        /// <summary>
        /// This default is shown while the grid is in loading state, as set in LoadData.
        /// </summary>
        [Parameter]
        public RenderFragment LoadingContent { get; set; } = builder =>
            builder.AddMarkupContent(0, "<div style=\"width: 100%; height: 100%; display: flex; align-items: center; justify-content: center;\">Chargement . . .</div>");

        [Parameter]
        public RenderFragment EmptyContent { get; set; } = builder =>
            builder.AddMarkupContent(0, "<div></div>");

        /// <summary>
        /// Options de filtrage et tri
        /// </summary>
        [Parameter]
        public PaginationFilterData Filter { get; set; } = new();

        /// <summary>
        /// Mettre en surbrillance la ligne survolée
        /// </summary>
        [Parameter]
        public bool ShowHover { get; set; } = true;

        /// <summary>
        /// Template pour le message de résumé de la pagination
        /// </summary>
        [Parameter]
        public RenderFragment<PaginationState> PaginationSummaryTemplate { get; set; } = pagination => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddContent(1, pagination.TotalItemCount);
            builder.AddContent(2, " lignes");
            builder.CloseElement();
        };

        /// <summary>
        /// Template pour le texte de la pagination (Z/X)
        /// </summary>
        [Parameter]
        public RenderFragment<PaginationState> PaginationTextTemplate { get; set; } = pagination => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddContent(1, "Page ");
            // The page index is zero-based, so one is added for display; for example, index 0 of 4
            // pages (LastPageIndex 3) shows "Page 1 / 4".
            builder.AddContent(2, pagination.CurrentPageIndex + 1);
            builder.AddContent(3, " / ");
            builder.AddContent(4, pagination.LastPageIndex + 1);
            builder.CloseElement();
        };

        /// <summary>
        /// Valider les forms avant de soumettre les requetes
        /// </summary>
        [Parameter]
        public bool ValidateForms { get; set; } = true;

        /// <summary>
        /// Elements actuellement selectionnnées
        /// </summary>
        [Parameter]
        public IEnumerable<T> SelectedItems { get; set; } = [];

        #endregion

        #region fields

        private FluentDataGrid<T> dataGrid = default!;

        #endregion

        #region properties

        private string _class => new CssBuilder("kelpie-table-container")
            .AddClass(Class)
            .Build();

        private string _style => Style;


        /// <summary>
        /// 25 items per page is the default when the parent does not set PageSize.
        /// </summary>
        private readonly PaginationState _pagination = new PaginationState { ItemsPerPage = 25 };


        private IQueryable<T>? _page;
        private int _pageSize = 25;
        private int _currentPage = 0;
        private int _total = 0;
        private List<ColumnDefinition<T>> columns = new List<ColumnDefinition<T>>();
        private bool _allowRead = true;
        private bool _allowCreate = false;
        private bool _allowUpdate = false;
        private bool _allowDelete = false;
        /// <summary>
        /// Replaced on every load so that each read has its own token and can be cancelled by the
        /// next one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        #endregion

        #region constructor

        public KelpieTable()
        {
            // The default row class marks selected rows by comparing Id, not by reference, so an
            // item still counts as selected after a reload returns new instances. A RowClass
            // passed as a parameter replaces this highlight.
            RowClass = item => BoundSelectedItems.Any(i => i.Id == item.Id) ? "kelpie-table-row-select" : "";
        }

        #endregion

        #region methods

        #region init methods
        /// <summary>
        /// Read rights are checked first. Without them, columns and the create, update and delete
        /// rights are never loaded, and the markup shows only Unauthorized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            AuthorizeResult readResult = await HumbabaAuthorizationService.Authorize<T, AllowReadAttribute>();
            _allowRead = readResult.Success;

            if (_allowRead == false)
            {
                return;
            }

            // Column definitions are built only for readers, so an unauthorized view creates no
            // columns.
            columns = ColumnDefinition<T>.GetDefinitions();
            AuthorizeResult createResult = await HumbabaAuthorizationService.Authorize<T, AllowCreateAttribute>();
            _allowCreate = createResult.Success;

            AuthorizeResult updateResult = await HumbabaAuthorizationService.Authorize<T, AllowUpdateAttribute>();
            _allowUpdate = updateResult.Success;

            AuthorizeResult deleteResult = await HumbabaAuthorizationService.Authorize<T, AllowDeleteAttribute>();
            _allowDelete = deleteResult.Success;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Reload refreshes through the grid, which calls RefreshItemsAsync and then LoadData, so
        /// the current sort is applied again.
        /// </summary>
        public Task Reload()
        {
            return dataGrid.RefreshDataAsync(true);
        }

        #endregion

        #region private methods

        private async Task RefreshItemsAsync(GridItemsProviderRequest<T> arg)
        {
            // Only the first sort property is used; a grid sorted on several keys is reduced to
            // its first key.
            SortedProperty? sort = arg.GetSortByProperties().FirstOrDefault();

            // When no sortable column is active, Filter keeps its previous OrderedBy and
            // direction, so the last sort, or one preset by the caller through the Filter
            // parameter, still applies.
            if (arg.SortByColumn is not null && string.IsNullOrWhiteSpace(sort?.PropertyName) == false)
            {
                Filter.OrderedBy = sort?.PropertyName;
                Filter.IsOrderByDescending = sort?.Direction == SortDirection.Descending;
            }

            await LoadData();
        }

        /// <summary>
        /// Loads the current page into _page. Only ErrorDataException is turned into an error
        /// dialog; any other exception from the read is not caught here.
        /// </summary>
        private async Task LoadData()
        {
            dataGrid.SetLoadingState(true);

            // Cancelling the previous token before replacing it makes an older read that is still
            // running end in TaskCanceledException, so a slow earlier page can never overwrite a
            // newer one. The new source must exist before the read below takes its token.
            await _cancellationTokenSource.CancelAsync();
            _cancellationTokenSource = new CancellationTokenSource();
            await InvokeAsync(StateHasChanged);

            // Filter is copied from the paginator on every load because paging is driven by
            // _pagination, not by Filter; the service sees a zero-based page index, e.g. page
            // index 2 with 25 items per page.
            Filter.CurrentPage = _pagination.CurrentPageIndex;
            Filter.PageSize = _pagination.ItemsPerPage;

            PaginationContainer<T> data;

            try
            {
                data = await KelpieService.Read<T, PaginationFilterData>(Filter, cancellationToken: _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
                // signifie que la requetes est arrêtée
                return;
            }
            catch (ErrorDataException ex)
            {
                // The loading state is cleared before the error dialog is awaited so the grid does
                // not stay in loading mode while the dialog is open.
                dataGrid.SetLoadingState(false);
                await ModalService.ShowError(ex.CustomErrorData, "Une erreur est survenue");
                return;
            }

            _page = data.Datas.AsQueryable();
            // The total is set before the loading state is cleared so the paginator's page count
            // matches the rows just loaded.
            await _pagination.SetTotalItemCountAsync(data.Total, false);
            dataGrid.SetLoadingState(false);

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The button is shown but disabled when the right is missing, because the action column
        /// appears as soon as any one of the three rights is granted.
        /// </summary>
        private EIconButtonState GetCreateState()
        {
            return _allowCreate ? EIconButtonState.None : EIconButtonState.Disabled;
        }

        private EIconButtonState GetUpdateState()
        {
            return _allowUpdate ? EIconButtonState.None : EIconButtonState.Disabled;
        }

        private EIconButtonState GetDeleteState()
        {
            return _allowDelete ? EIconButtonState.None : EIconButtonState.Disabled;
        }

        /// <summary>
        /// Create is offered only when the user has create rights. A null result from the dialog
        /// means it was cancelled and nothing is sent.
        /// </summary>
        private async Task Create()
        {
            T? element;

            if (ValidateForms)
            {
                // With ValidateForms set, the form goes through the validating dialog before the
                // element is returned; otherwise it is returned as entered.
                element = await ModalService.ShowHagFormSmallModalWithValidation(new T());
            }
            else
            {
                element = await ModalService.ShowHagFormSmallModal(
                    "Edition",
                    new T(),
                    confirmButtonText: "Valider",
                    cancelButtonText: "Fermer"
                );
            }

            if (element == null) return;

            try
            {
                // The list is reloaded only after a successful create, so a failed request leaves
                // the current page as it is.
                await KelpieService.Create<T>(element);
            }
            catch (ErrorDataException ex)
            {
                await ModalService.ShowError(ex.CustomErrorData, "Une erreur est survenue");
                return;
            }

            await LoadData();
        }

        /// <summary>
        /// The element is read again by id before editing, so the form shows the stored values
        /// rather than the grid row.
        /// </summary>
        private async Task Update(string id)
        {
            T element;

            try
            {
                element = await KelpieService.Read<T>(id);
            }
            catch (ErrorDataException ex)
            {
                await ModalService.ShowError(ex.CustomErrorData, "Une erreur est survenue");
                return;
            }

            if (ValidateForms)
            {
                element = await ModalService.ShowHagFormSmallModalWithValidation(element);
            }
            else
            {
                element = await ModalService.ShowHagFormSmallModal(
                    "Edition",
                    element,
                    confirmButtonText: "Valider",
                    cancelButtonText: "Fermer"
                );
            }


            // A cancelled dialog returns null, and nothing is updated or reloaded.
            if (element == null) return;

            try
            {
                await KelpieService.Update<T>(element);
            }
            catch (ErrorDataException ex)
            {
                await ModalService.ShowError(ex.CustomErrorData, "Une erreur est survenue");
                return;
            }
            await LoadData();
        }

        /// <summary>
        /// Delete runs on click without a confirmation dialog.
        /// </summary>
        private async Task Delete(string id)
        {
            try
            {
                await KelpieService.Delete<T>(id);
            }
            catch (ErrorDataException ex)
            {
                await ModalService.ShowError(ex.CustomErrorData, "Une erreur est survenue");
                return;
            }

            await LoadData();
        }

        #endregion

        #endregion
    }
}
