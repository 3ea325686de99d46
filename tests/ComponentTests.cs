/*
 * Renders the mint page's panels with bUnit and checks which markup appears. Most of them are
 * wrapped in a MintStateHost that supplies the current MintState, the right-chain flag and the
 * child content. Small RenderFragment builders place each panel inside the host, so a test can
 * choose the state and the panel independently. The expectations show how the panels depend on
 * their host. MintStatePanel and MintStateErrorPanel show content only for certain states, and a
 * MintStatePanel rendered on its own throws.
 */
using System;
using Bunit;
using GarroLio.LunarMint.Blazor.Client.Models;
using GarroLio.LunarMint.Blazor.Client.Shared;
using Microsoft.AspNetCore.Components;
using Nethereum.Web3;
using Xunit;

namespace GarroLio.LunarMint.Blazor.Client.Tests
{
    /// <summary>
    /// Job 8: the panels as parts, each inside a MintStateHost as the page puts it.
    /// </summary>
    public class ComponentTests : BunitContext
    {
        /// <summary>
        /// isCorrectChain defaults to true, so only the chain test has to pass it.
        /// </summary>
        private IRenderedComponent<MintStateHost> Host(MintState state, RenderFragment content, bool isCorrectChain = true) =>
            Render<MintStateHost>(ps => ps.Add(p => p.CurrentState, state).Add(p => p.IsCorrectChain, isCorrectChain).Add(p => p.ChildContent, content));

        /// <summary>
        /// Builds a MintStatePanel for one state, with fixed text to search for in the markup.
        /// </summary>
        private static RenderFragment Panel(MintState visibleState) => builder =>
        {
            builder.OpenComponent<MintStatePanel>(0);
            builder.AddComponentParameter(1, nameof(MintStatePanel.VisibleState), visibleState);
            builder.AddComponentParameter(2, nameof(MintStatePanel.ChildContent), (RenderFragment)(b => b.AddContent(0, "panel shown")));
            builder.CloseComponent();
        };

        [Theory]
        [InlineData(Severity.Error, "bg-light-danger text-danger")]
        [InlineData(Severity.Warning, "bg-light-warning text-warning")]
        [InlineData(Severity.Progress, "bg-light-info text-info")]
        public void WarningPanelColoursBySeverity(Severity severity, string classes)
        {
            var panel = Render<WarningPanel>(ps => ps.Add(p => p.Severity, severity).Add(p => p.IsVisible, true));
            // EndsWith checks that the severity classes come last in the div's class list,
            // whatever base classes precede them.
            Assert.EndsWith(classes, panel.Find("div").ClassName);
        }

        [Fact]
        public void MintProgressPanelShowsABarForProgressAndAWarningOtherwise()
        {
            var progress = new MintProgress { Severity = Severity.Progress, DisplayText = "Working" };
            RenderFragment panel(Severity? visible) => builder =>
            {
                builder.OpenComponent<MintProgressPanel>(0);
                builder.AddComponentParameter(1, nameof(MintProgressPanel.MintProgress), progress);
                builder.AddComponentParameter(2, nameof(MintProgressPanel.VisibleSeverity), visible);
                builder.CloseComponent();
            };

            // With no VisibleSeverity and a Progress severity, the text appears inside the
            // progress bar.
            Assert.Equal("Working", Host(MintState.BalanceCheckRequested, panel(null)).Find(".progress-bar").TextContent);
            // A panel limited to Error shows nothing while the progress is only Progress.
            Assert.DoesNotContain("Working", Host(MintState.BalanceCheckRequested, panel(Severity.Error)).Markup);

            // The same MintProgress object is changed, and a fresh host then renders it as an
            // error.
            progress.Severity = Severity.Error;
            var host = Host(MintState.BalanceCheckRequested, panel(Severity.Error));
            Assert.Empty(host.FindAll(".progress-bar"));
            // An Error is shown as a danger-coloured warning rather than a bar.
            Assert.Contains("text-danger", host.Find("div").ClassName);
        }

        [Fact]
        public void MintStatePanelShowsInItsStateOnTheRightChain()
        {
            var host = Host(MintState.UserRegistered, Panel(MintState.UserRegistered));
            Assert.Contains("panel shown", host.Markup);
            // HasMintState answers for the host's current state only.
            Assert.True(host.Instance.HasMintState(MintState.UserRegistered));
            Assert.False(host.Instance.HasMintState(MintState.WalletConnected));

            Assert.DoesNotContain("panel shown", Host(MintState.WalletConnected, Panel(MintState.UserRegistered)).Markup);
            // The right state is not enough on the wrong chain.
            Assert.DoesNotContain("panel shown", Host(MintState.UserRegistered, Panel(MintState.UserRegistered), isCorrectChain: false).Markup);
        }

        [Fact]
        public void APanelOutsideAHostFailsFast()
        {
            // A panel rendered without a host throws ArgumentNullException at render.
            Assert.Throws<ArgumentNullException>(() => Render<MintStatePanel>());
        }

        /// <summary>
        /// Of the states listed, the error panel is shown only for ContractTransaction and
        /// TokenIssued.
        /// </summary>
        [Theory]
        [InlineData(MintState.NftCalculationComplete, false)]
        [InlineData(MintState.ContractTransaction, true)]
        [InlineData(MintState.TokenIssued, true)]
        [InlineData(MintState.MintState1000, false)]
        [InlineData(MintState.TransactionComplete, false)]
        public void MintStateErrorPanelShowsWhileTheTransactionRuns(MintState state, bool shown)
        {
            RenderFragment panel = builder =>
            {
                builder.OpenComponent<MintStateErrorPanel>(0);
                builder.AddComponentParameter(1, nameof(MintStateErrorPanel.ChildContent), (RenderFragment)(b => b.AddContent(0, "keep this page open")));
                builder.CloseComponent();
            };
            Assert.Equal(shown, Host(state, panel).Markup.Contains("keep this page open"));
        }

        [Fact]
        public void BalancePanelShowsTheCostAndTheShortfall()
        {
            // Balance is 0.3 ETH, 0.2 per NFT, no gas, and an allowance of 3.
            var wallet = new WalletStatus
            {
                Balance = Web3.Convert.ToWei(0.3m),
                BalanceVerifiedDetails = new BalanceVerifiedDetails("ETH", 3, Web3.Convert.ToWei(0.3m), Web3.Convert.ToWei(0.2m), 0, 3)
            };
            // Requesting 2 costs 0.4, which leaves 0.1 short. The maximum of 3 costs 0.6, which
            // leaves 0.3 short.
            wallet.BalanceVerifiedDetails.UpdateAdditionalNeeded(2);
            RenderFragment panel = builder =>
            {
                builder.OpenComponent<BalanceVerifiedDetailsPanel>(0);
                builder.AddComponentParameter(1, nameof(BalanceVerifiedDetailsPanel.CurrentWalletStatus), wallet);
                builder.AddComponentParameter(2, nameof(BalanceVerifiedDetailsPanel.TokensRequested), 2);
                builder.CloseComponent();
            };

            // Runs of whitespace are collapsed to one space, so line breaks in the markup do not
            // split the phrases checked below.
            var text = System.Text.RegularExpressions.Regex.Replace(Host(MintState.NftCalculationComplete, panel).Find("div").ParentElement.TextContent, @"\s+", " ");
            Assert.Contains("0.3 ETH", text);
            Assert.Contains("0.4 ETH + 0 Gas", text);
            Assert.Contains("Purchase the requested NFTs by adding 0.1 ETH", text);
            Assert.Contains("Purchase the maximum NFTs by adding 0.3 ETH", text);
        }
    }
}
