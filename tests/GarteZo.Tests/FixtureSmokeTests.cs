using Bunit;
namespace GarteZo.Tests;

[Collection("App")]
public sealed class FixtureSmokeTests(AppFixture app)
{
    [Fact]
    public async Task SalePageShowsImportedGoods()
    {
        await app.PrepareAsync(1);
        using var ctx = app.NewContext();
        var cut = ctx.Render<GarteZo.Components.Pages.Bar.PGoodsSale>();
        cut.WaitForAssertion(() => Assert.Contains("Капучино", cut.Markup));
    }
}
