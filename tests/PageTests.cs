/*
 * Renders the mint page with bUnit against a real client's view model and app state, covering the
 * loading text, the sale view and the countdown that leads to a reload of the sale.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Bunit;
using GarroLio.Lunar.Core.Models;
using GarroLio.LunarMint.Blazor.Client.Shared;
using IndexPage = GarroLio.LunarMint.Blazor.Client.Pages.Index;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarroLio.LunarMint.Blazor.Client.Tests
{
    /// <summary>
    /// Jobs 1 and 2: the mint page, with the view model and app state that Program.cs registers.
    /// </summary>
    public class PageTests : BunitContext
    {
        private IRenderedComponent<IndexPage> RenderPage(Client client)
        {
            // The client's own instances are registered, so the page and the test observe the same
            // objects. This must happen before Render.
            Services.AddSingleton(client.ViewModel);
            Services.AddSingleton(client.AppState);
            return Render<IndexPage>();
        }

        [Fact]
        public async Task PageShowsLoadingThenTheSale()
        {
            await using var client = Client.Create(1);
            var page = RenderPage(client);
            Assert.Contains("Loading...", page.Markup);

            // Start runs through the renderer's dispatcher, so the state changes it causes can
            // re-render the page.
            await page.InvokeAsync(client.Start);
            page.WaitForAssertion(() => Assert.Contains("Connect", page.Markup));
            Assert.Contains("Lunar Meteorites", page.Markup);
        }

        [Fact]
        public async Task CountdownTicksThenTheSaleIsLoadedAgain()
        {
            await using var client = await Client.Start(1);
            // Clearing the current sale and setting a next sale three seconds away makes the page
            // show the countdown.
            client.AppState.CurrentSale = null;
            client.AppState.NextSaleStatus = new AssetSaleSummary { DisplayName = "Meteorite Shower", NextDate = DateTimeOffset.UtcNow.AddSeconds(3), RequiresTimer = true };
            var page = RenderPage(client);

            // By render time a little under three seconds remain, and the test expects this shown
            // as 2 seconds.
            Assert.Contains("The Meteorite Shower sale starts in 2 seconds", page.Markup);
            page.WaitForAssertion(() => Assert.Contains("starts in 1 second.", page.Markup), TimeSpan.FromSeconds(3));
            // When the countdown expires the sale is loaded again from the hub, and the Connect
            // button comes back.
            page.WaitForAssertion(() => Assert.Contains("Connect", page.Markup), TimeSpan.FromSeconds(10));
            Assert.NotNull(client.AppState.CurrentSale);
        }

        [Fact]
        public void CountdownRunsAgainWhenTheReloadedSaleIsPostponed()
        {
            // Counts expirations, so each Wait below consumes exactly one.
            using var expired = new SemaphoreSlim(0);
            var countdown = Render<Countdown>(ps => ps
                .Add(p => p.Status, new AssetSaleSummary { DisplayName = "Meteorite Shower", NextDate = DateTimeOffset.UtcNow, RequiresTimer = true })
                .Add(p => p.CountdownExpiredAction, () => expired.Release()));
            Assert.True(expired.Wait(TimeSpan.FromSeconds(3)));

            // A new Status one second ahead must start the countdown again and expire a second
            // time.
            countdown.Render(ps => ps.Add(p => p.Status, new AssetSaleSummary { DisplayName = "Meteorite Shower", NextDate = DateTimeOffset.UtcNow.AddSeconds(1), RequiresTimer = true }));
            Assert.True(expired.Wait(TimeSpan.FromSeconds(4)));
        }
    }
}
