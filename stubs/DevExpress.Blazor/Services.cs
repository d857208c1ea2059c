// Stand-in for DevExpress Blazor's registration, IDialogService, MessageBoxOptions and the toast
// service behind DxToast/DxToastProvider.
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DevExpressBlazorServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the dialog and toast services once per scope; calling it again only applies
        /// the options.
        /// </summary>
        public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services, Action<GlobalOptions>? configure = null)
        {
            services.AddOptions();
            services.TryAddScoped<DialogService>();
            services.TryAddScoped<IDialogService>(sp => sp.GetRequiredService<DialogService>());
            services.TryAddScoped<ToastService>();
            if (configure != null)
                services.Configure(configure);
            return services;
        }
    }
}

namespace DevExpress.Blazor
{
    /// <summary>
    /// Application-wide editor options; they only change looks here.
    /// </summary>
    public class GlobalOptions
    {
        public bool ShowValidationIcon { get; set; }
    }

    public class MessageBoxOptions
    {
        public string? Text { get; set; }
        public string? OkButtonText { get; set; }
        public string? CancelButtonText { get; set; }
        public bool ShowIcon { get; set; }
        public bool ShowCloseButton { get; set; } = true;
        public MessageBoxThemeMode ThemeMode { get; set; }
        public MessageBoxRenderStyle RenderStyle { get; set; }
        public string? CssClass { get; set; }
    }

    /// <summary>
    /// Opens message boxes that DxDialogProvider shows; each task completes when the user answers.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// True for OK; false for Cancel or the close button.
        /// </summary>
        Task<bool> ConfirmAsync(MessageBoxOptions options);

        /// <summary>
        /// A message with one OK button; completes when it is closed.
        /// </summary>
        Task AlertAsync(MessageBoxOptions options);
    }

    internal sealed class DialogService : IDialogService
    {
        internal sealed record OpenDialog(MessageBoxOptions Options, bool IsConfirm, TaskCompletionSource<bool> Result);

        private readonly List<OpenDialog> dialogs = new();

        internal event Action? Changed;

        internal IReadOnlyList<OpenDialog> Dialogs
        {
            get { lock (dialogs) return dialogs.ToList(); }
        }

        public Task<bool> ConfirmAsync(MessageBoxOptions options) => Open(options, true);

        public Task AlertAsync(MessageBoxOptions options) => Open(options, false);

        private Task<bool> Open(MessageBoxOptions options, bool isConfirm)
        {
            var dialog = new OpenDialog(options, isConfirm,
                new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
            lock (dialogs) dialogs.Add(dialog);
            Changed?.Invoke();
            return dialog.Result.Task;
        }

        internal void Close(OpenDialog dialog, bool result)
        {
            lock (dialogs) dialogs.Remove(dialog);
            Changed?.Invoke();
            dialog.Result.TrySetResult(result);
        }
    }

    /// <summary>
    /// Holds the toasts shown per provider name until their display time ends.
    /// </summary>
    internal sealed class ToastService
    {
        internal sealed class ShownToast
        {
            public required DxToast Toast { get; init; }
            public bool Frozen { get; set; }
        }

        private readonly List<ShownToast> toasts = new();

        internal event Action? Changed;

        internal IReadOnlyList<ShownToast> For(string? providerName)
        {
            lock (toasts) return toasts.Where(t => t.Toast.ProviderName == providerName).ToList();
        }

        internal void Show(DxToast toast)
        {
            var shown = new ShownToast { Toast = toast };
            lock (toasts)
            {
                toasts.RemoveAll(t => t.Toast == toast);
                toasts.Add(shown);
            }
            Changed?.Invoke();
            _ = HideLater(shown, toast.DisplayTime);
        }

        private async Task HideLater(ShownToast shown, TimeSpan displayTime)
        {
            await Task.Delay(displayTime);
            if (!shown.Frozen)
                Hide(shown);
        }

        internal void Hide(ShownToast shown)
        {
            lock (toasts) toasts.Remove(shown);
            Changed?.Invoke();
        }
    }
}
