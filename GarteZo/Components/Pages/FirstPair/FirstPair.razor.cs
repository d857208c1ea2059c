using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarteZo.Components.Pages.FirstPair
{
    /// <summary>Trang thiết lập pair cũ — giữ URL nhưng luôn quay về app chính.</summary>
    [Route("/first-pair")]
    public class PFirstPair : ComponentBase
    {
        [Inject] NavigationManager NavigationManager { get; set; } = default!;

        protected override void OnInitialized()
        {
            // replace: true drops this route from history, so Back does not return here.
            NavigationManager.NavigateTo("/", forceLoad: false, replace: true);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
