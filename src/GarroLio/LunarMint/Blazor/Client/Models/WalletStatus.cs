/*
 * Holds what the client knows of one wallet and tells listeners when it changes. Every settable
 * property stores through Set, which raises PropertyChanged with that property's own name, and
 * only when the new value differs. DisplayBalance is computed from Balance on each read and raises
 * no event of its own, so a Balance event is the cue to read it again. Fields start at their
 * defaults, so a new instance has AllowState Unknown, LastMintState UserRegistrationStarted and a
 * zero balance.
 */
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using Nethereum.Web3;

namespace GarroLio.LunarMint.Blazor.Client.Models
{
    /// <summary>
    /// What is known of one wallet address. Amounts are in wei.
    /// </summary>
    public class WalletStatus : INotifyPropertyChanged
    {
        private string address;
        private MintState lastMintState;
        private WalletAllowState allowState;
        private BigInteger balance;
        private BalanceVerifiedDetails balanceVerifiedDetails;
        private int chainId;
        private BigInteger estimatedGas;
        private bool isCheckingBalance;
        private bool isConnected;
        private bool isRegistered;
        private bool isTermsChecked;
        private int tokensAllowed;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Address { get => address; set => Set(ref address, value); }

        public WalletAllowState AllowState { get => allowState; set => Set(ref allowState, value); }

        public BigInteger Balance { get => balance; set => Set(ref balance, value); }

        public BalanceVerifiedDetails BalanceVerifiedDetails { get => balanceVerifiedDetails; set => Set(ref balanceVerifiedDetails, value); }

        public int ChainId { get => chainId; set => Set(ref chainId, value); }

        /// <summary>
        /// The balance in ether.
        /// </summary>
        public decimal DisplayBalance => Web3.Convert.FromWei(Balance);

        public BigInteger EstimatedGas { get => estimatedGas; set => Set(ref estimatedGas, value); }

        public bool IsCheckingBalance { get => isCheckingBalance; set => Set(ref isCheckingBalance, value); }

        public bool IsConnected { get => isConnected; set => Set(ref isConnected, value); }

        public bool IsRegistered { get => isRegistered; set => Set(ref isRegistered, value); }

        public bool IsTermsChecked { get => isTermsChecked; set => Set(ref isTermsChecked, value); }

        /// <summary>
        /// The state this wallet was in when another wallet was selected.
        /// </summary>
        public MintState LastMintState { get => lastMintState; set => Set(ref lastMintState, value); }

        public int TokensAllowed { get => tokensAllowed; set => Set(ref tokensAllowed, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals compares BigInteger values and the enums by value, so setting the same
            // balance again raises nothing. BalanceVerifiedDetails has no Equals of its own, so a
            // new instance with equal numbers still counts as a change.
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            // CallerMemberName fills propertyName with the calling property, so setting Balance
            // names "Balance" and never "DisplayBalance".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
