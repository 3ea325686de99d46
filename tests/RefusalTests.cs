/*
 * Drives each way a connect or mint can be refused and checks the state, severity and text it ends
 * in. Wallet faults come from NodeMetaMask settings made after Start, and allowance faults come
 * from the hub. The tests use different node accounts because the hub keeps each wallet's
 * reservations.
 */
using System.Threading.Tasks;
using GarroLio.LunarMint.Blazor.Client.Models;
using Microsoft.JSInterop;
using Xunit;

namespace GarroLio.LunarMint.Blazor.Client.Tests
{
    /// <summary>
    /// Job 6: each refusal ends in its own state and text; then the failure paths of the balance
    /// check and of the deposit's watch.
    /// </summary>
    public class RefusalTests
    {
        [Fact]
        public async Task NoMetaMask()
        {
            await using var client = await Client.Start(1);
            // Set after Start, so only the connect step sees a missing wallet.
            client.MetaMask.Installed = false;
            await client.Connect(MintState.MetaMaskNotInstalled);
            Assert.StartsWith("MetaMask is not installed.", client.ViewModel.MintProgress.DisplayText);
        }

        [Fact]
        public async Task ConnectionDeclined()
        {
            await using var client = await Client.Start(1);
            client.MetaMask.DeclinesConnection = true;
            await client.Connect(MintState.MetaMaskConnectionRejected);
            // No wallet status is kept after a refused connection.
            Assert.Null(client.ViewModel.CurrentWalletStatus);
        }

        [Fact]
        public async Task WalletNotOnTheAllowlist()
        {
            await using var client = await Client.Start(9);
            await client.Connect(MintState.WalletNotAllowlisted);
            Assert.Equal(WalletAllowState.NotAllowed, client.ViewModel.CurrentWalletStatus.AllowState);
            Assert.Equal(Severity.Error, client.ViewModel.MintProgress.Severity);
        }

        [Fact]
        public async Task PerWalletLimitReached()
        {
            // The first client uses up account 3's allowance of 3 and is disposed. The hub still
            // remembers the reservation for the next client.
            await using (var first = await Client.Start(3))
            {
                await first.Connect();
                await first.Mint(3);
            }
            await using var client = await Client.Start(3);
            await client.Connect(MintState.WalletAllocationLimitReached);
            Assert.Equal(Severity.Warning, client.ViewModel.MintProgress.Severity);
        }

        [Fact]
        public async Task BalanceTooSmallReadFromHex()
        {
            await using var client = await Client.Start(6);
            // The high bit is set: read naively as signed hex, this would be -1.
            client.MetaMask.Balance = "0xff";
            await client.Connect(MintState.BalanceInsufficient);
            // 255 wei is far below the 0.15 ETH that three NFTs cost.
            Assert.Equal(255, client.ViewModel.CurrentWalletStatus.Balance);
            Assert.StartsWith("You’ll need 0.15", client.ViewModel.MintProgress.DisplayText);
        }

        [Fact]
        public async Task ReservationRefusedShowsTheHubsReason()
        {
            await using var client = await Client.Start(7);
            await client.Connect();
            // Requesting 4 is beyond the allowance of 3. The hub's reason is kept as the details
            // and also leads the displayed text.
            await client.Mint(4, MintState.NftReservationFailed);
            Assert.Equal("This wallet may mint 3 more.", client.ViewModel.MintProgress.AdditionalDetails);
            Assert.StartsWith("This wallet may mint 3 more. Please open a ticket", client.ViewModel.MintProgress.DisplayText);
        }

        [Fact]
        public async Task DepositDeclined()
        {
            await using var client = await Client.Start(5);
            await client.Connect();
            client.MetaMask.DeclinesTransactions = true;
            // Declining at the deposit's eth_sendTransaction ends in the failure state.
            await client.Mint(1, MintState.DepositTransactionFailed);
        }

        [Fact]
        public async Task BalanceCheckFailures()
        {
            await using var unavailable = await Client.Start(6);
            unavailable.MetaMask.Balance = new JSException("The node is down.");
            // A thrown balance call means the chain is unavailable, and the checking flag must not
            // be left on.
            await unavailable.Connect(MintState.BlockchainUnavailable);
            Assert.False(unavailable.ViewModel.CurrentWalletStatus.IsCheckingBalance);

            await using var unreadable = await Client.Start(6);
            // A string that is not hex is read as a balance of -1 and treated as insufficient.
            unreadable.MetaMask.Balance = "0xnot-hex";
            await unreadable.Connect(MintState.BalanceInsufficient);
            Assert.Equal(-1, unreadable.ViewModel.CurrentWalletStatus.Balance);
        }

        [Fact]
        public async Task DepositNeverMinedIsWatchedFiveTimesThenRefused()
        {
            await using var client = await Client.Start(8);
            await client.Connect();
            // This hash is returned without sending anything, and the node finds no receipt for
            // it, as the expected details show.
            client.MetaMask.TransactionHash = "0x" + new string('0', 64);
            var acknowledgements = 0;
            client.ViewModel.PropertyChanged += (_, e) => acknowledgements += e.PropertyName == nameof(client.ViewModel.MintState) && client.ViewModel.MintState == MintState.DepositTransactionAcknowledged ? 1 : 0;

            await client.Mint(1, MintState.DepositTransactionFailed);

            // The deposit is acknowledged five times while it is watched before it is refused.
            Assert.Equal(5, acknowledgements);
            Assert.Equal("No receipt was found for the deposit.", client.ViewModel.MintProgress.AdditionalDetails);
        }
    }
}
