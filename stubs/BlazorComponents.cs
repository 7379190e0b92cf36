// Stand-in for the com.evrivo.lib.BlazorComponents library: CSS class builder and icon button states.
namespace com.evrivo.lib.BlazorComponents.Helpers
{
    public class CssBuilder(string value)
    {
        private readonly List<string> _classes = [value];

        /// <summary>
        /// Adds the class; null or empty adds nothing.
        /// </summary>
        public CssBuilder AddClass(string? value)
        {
            if (!string.IsNullOrEmpty(value))
                _classes.Add(value);
            return this;
        }

        public string Build()
        {
            return string.Join(" ", _classes);
        }
    }
}

namespace com.evrivo.lib.BlazorComponents.Models.Enums
{
    public enum EIconButtonState
    {
        None,
        Disabled
    }
}
