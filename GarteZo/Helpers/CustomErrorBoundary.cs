using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace GarteZo.Helpers
{
    /// <summary>
    /// Error boundary around the routed page: the error is written to the console and the boundary
    /// recovers when the user navigates to another page, so one failing page does not block the
    /// menu.
    /// </summary>
    public class CustomErrorBoundary : ErrorBoundary, IDisposable
    {
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        protected override async Task OnErrorAsync(Exception exception)
        {
            Console.Error.WriteLine(exception);
            await base.OnErrorAsync(exception);
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => _ = InvokeAsync(Recover);

        public void Dispose() => NavigationManager.LocationChanged -= OnLocationChanged;
    }
}
