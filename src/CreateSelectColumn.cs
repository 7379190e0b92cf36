using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace Kelpie.Blazor
{
    /// <summary>
    /// FluentUI's select column, with the parameter names that KelpieTable passes: Mode is its
    /// SelectMode and SelectColumnTemplate its cell template.
    /// </summary>
    public class CreateSelectColumn<TGridItem> : SelectColumn<TGridItem>
    {
        [Parameter]
        public DataGridSelectMode Mode { get => SelectMode; set => SelectMode = value; }

        [Parameter]
        public RenderFragment<TGridItem>? SelectColumnTemplate { get => ChildContent; set => ChildContent = value; }
    }
}
