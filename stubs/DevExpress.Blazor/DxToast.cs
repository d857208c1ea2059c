// Stand-in for DevExpress Blazor's DxToast: a toast template that Show() puts into the
// DxToastProvider named by ProviderName for DisplayTime.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor
{
    public class DxToast : ComponentBase
    {
        [Inject] private ToastService Toasts { get; set; } = default!;
        [Parameter] public string? Title { get; set; }
        [Parameter] public ToastRenderStyle RenderStyle { get; set; }
        [Parameter] public ToastThemeMode ThemeMode { get; set; }
        [Parameter] public TimeSpan DisplayTime { get; set; } = TimeSpan.FromSeconds(5);
        [Parameter] public string? ProviderName { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Shows the toast; safe to call from any thread.
        /// </summary>
        public void Show() => _ = InvokeAsync(() => Toasts.Show(this));
    }
}
