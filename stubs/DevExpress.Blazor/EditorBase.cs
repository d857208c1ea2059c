// Stand-in for what DevExpress Blazor's data editors share: enabled state, null text, bind mode,
// clear button and the attributes a caller adds (styles on the editor, handlers on its input).
using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor
{
    public abstract class EditorBase : ComponentBase
    {
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public string? CssClass { get; set; }
        [Parameter] public string? InputCssClass { get; set; }
        [Parameter] public string? NullText { get; set; }
        [Parameter] public BindValueMode BindValueMode { get; set; }
        [Parameter] public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; }
        [Parameter] public bool ShowValidationIcon { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

        protected const string RootStyle = "display:inline-flex;align-items:center;position:relative;max-width:100%";
        protected const string InputStyle = "flex:1;min-width:0;width:100%;font:inherit;padding:.3rem .5rem;border:1px solid #ced4da;border-radius:.25rem";
        protected const string ClearStyle = "position:absolute;right:.3rem;border:0;background:none;cursor:pointer;color:#6c757d";

        /// <summary>
        /// Attributes for the editor's root element (style, class and the like).
        /// </summary>
        protected IEnumerable<KeyValuePair<string, object>> RootAttributes =>
            AdditionalAttributes?.Where(a => !IsHandler(a.Key)) ?? Enumerable.Empty<KeyValuePair<string, object>>();

        /// <summary>
        /// Event handlers (onkeyup and the like) go on the input element.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, object>> InputAttributes =>
            AdditionalAttributes?.Where(a => IsHandler(a.Key)) ?? Enumerable.Empty<KeyValuePair<string, object>>();

        private static bool IsHandler(string name) => name.StartsWith("on", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Whether an input event (oninput, or onchange when not OnInput) passes the value on.
        /// </summary>
        protected bool Takes(bool isInputEvent) => isInputEvent == (BindValueMode == BindValueMode.OnInput);

        protected bool ShowClear(bool hasValue) => Enabled && hasValue && ClearButtonDisplayMode == DataEditorClearButtonDisplayMode.Auto;

        /// <summary>
        /// Converts typed text to T (invariant culture, comma taken as a decimal point); empty text
        /// gives default(T), an unreadable one returns false.
        /// </summary>
        internal static bool TryParse<T>(string? text, out T value)
        {
            var ok = TryParse(text, typeof(T), out var parsed);
            value = ok && parsed != null ? (T)parsed : default!;
            return ok;
        }

        internal static bool TryParse(string? text, Type type, out object? value)
        {
            value = null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (string.IsNullOrWhiteSpace(text))
            {
                if (target.IsValueType && target == type)
                    value = Activator.CreateInstance(type);
                return true;
            }
            try
            {
                value = target == typeof(DateTime)
                    ? DateTime.Parse(text, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(text.Trim().Replace(',', '.'), target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
            {
                return false;
            }
        }
    }
}
