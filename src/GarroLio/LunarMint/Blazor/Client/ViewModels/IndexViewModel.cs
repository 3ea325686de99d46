/*
 * Drives a wallet-based NFT mint page in Blazor: it connects to MetaMask, registers the selected
 * wallet through SignalR hub calls, reads the wallet balance, works out how many NFTs that balance
 * covers, then reserves, deposits and follows the mint. Progress is held in one MintState value
 * that hub callbacks, MetaMask events and the methods below set. The view model's own
 * PropertyChanged handler turns each new value into display text and a severity, then asks the
 * page to re-render. A typical run goes: account change, hub registration, balance read, Balance
 * change, can-mint request, WalletCanMint reply and gas estimate. After the user acts, it goes on
 * to reservation, the NftsReserved reply, a MetaMask deposit and the mint steps the hub reports.
 * Wallets are cached per lowercased address, so switching accounts brings back each one's last
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Numerics;
using System.Threading.Tasks;
using System.Waf.Foundation;
using ZalraVia.BlazarChain.Core.Models;
using CloudNimble.BlazorEssentials;
using CloudNimble.EasyAF.Configuration;
using CloudNimble.EasyAF.Core;
using Humanizer;
using GarroLio.LunarMint.Blazor.Client.Models;
using GarroLio.LunarMint.Blazor.Client.Services;
using MetaMask.Blazor;
using MetaMask.Blazor.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Nethereum.Contracts;
using Nethereum.Hex.HexTypes;
using Nethereum.JsonRpc.Client;
using Nethereum.Util;
using Nethereum.Web3;

namespace GarroLio.LunarMint.Blazor.Client.ViewModels
{
	public class IndexViewModel : ViewModelBase<ConfigurationBase, LunarAppState>
	{

		#region Fields

		/// <summary>
		/// Chain id last reported by MetaMask, taken from the Chain enum value, not the raw id.
		/// </summary>
		private int currentChainId;
		private WalletStatus currentWalletStatus;
		private const string discordInstructions = "Please open a ticket on Discord or email support@mint.example with your wallet address and we'll get it fixed for you.";
		private int lunarConfigChainId;
		/// <summary>
		/// Backing field for MintState; assigning through the property runs
		/// IndexViewModel_PropertyChanged, which rebuilds MintProgress.
		/// </summary>
		private MintState mintState;
		private int? tokenSupply;
		/// <summary>
		/// Every wallet seen in this session, looked up by lowercased address; cleared when
		/// MetaMask reports no account.
		/// </summary>
		private List<WalletStatus> walletStatuses;
		/// <summary>
		/// Set when a wallet's Balance changes and cleared once CalculateNftsPossibleFromBalance
		/// finishes, so the WalletCanMint reply recalculates even when the allowance is unchanged.
		/// </summary>
		private bool wasBalanceDirty;
		private int quantityRequested;

		#endregion

		#region Properties

		public int CurrentChainId
		{
			get => currentChainId;
			set => Set(() => CurrentChainId, ref currentChainId, value);
		}

		public WalletStatus CurrentWalletStatus
		{
			get => currentWalletStatus;
			set => Set(() => CurrentWalletStatus, ref currentWalletStatus, value);
		}

		public HubConnection HubConnection { get; set; }

		/// <summary>
		/// True when any side is still unknown (app chain 0, no wallet, or wallet chain 0), so the
		/// balance check is not blocked before the chain is known; otherwise the app chain must
		/// equal the MetaMask chain.
		/// </summary>
		public bool IsCorrectChain => AppState.CurrentChainId == 0 || CurrentWalletStatus == null || CurrentWalletStatus.ChainId == 0 || AppState.CurrentChainId == CurrentChainId;

		/// <summary>
		/// With 3 tokens allowed, quantity 1 gives false and quantity 3 gives true; with no wallet
		/// the lifted comparison against null is false.
		/// </summary>
		public bool IsDecrementEnabled => QuantityRequested > 1 && QuantityRequested <= CurrentWalletStatus?.TokensAllowed;

		/// <summary>
		/// With 3 allowed, quantity 2 can go up and quantity 3 cannot; a quantity of 0 disables
		/// both buttons.
		/// </summary>
		public bool IsIncrementEnabled => QuantityRequested > 0 && QuantityRequested < CurrentWalletStatus?.TokensAllowed;

		/// <summary>
		/// Needs matching chains, an allowlisted wallet with terms checked, a non-zero balance, and
		/// a quantity from 1 up to what the verified balance covers; if BalanceVerifiedDetails is
		/// null, the last comparison is false.
		/// </summary>
		public bool IsMintEnabled => AppState.CurrentChainId == CurrentChainId &&
									CurrentWalletStatus != null &&
									CurrentWalletStatus.ChainId == CurrentChainId &&
									CurrentWalletStatus.AllowState == WalletAllowState.Allowed &&
									CurrentWalletStatus.IsTermsChecked &&
									!CurrentWalletStatus.Balance.IsZero &&
									QuantityRequested > 0 && QuantityRequested <= CurrentWalletStatus.BalanceVerifiedDetails?.WalletBalanceMaxNfts;

		public IMetaMaskService MetaMaskService { get; set; }

		public IWeb3Factory Web3Factory { get; set; }

		public INonceServiceFactory NonceServiceFactory { get; set; }

		public MintProgress MintProgress { get; set; }

		public MintState MintState
		{
			get => mintState;
			set => Set(() => MintState, ref mintState, value);
		}

		public int? TokenSupply
		{
			get => tokenSupply;
			set => Set(() => TokenSupply, ref tokenSupply, value);
		}

		public List<int> TokensReceived { get; set; }

		public int QuantityRequested
		{
			get => quantityRequested;
			set => Set(() => QuantityRequested, ref quantityRequested, value);
		}

		#endregion

		#region Constructors

		/// <inheritdoc />
		public IndexViewModel(IMetaMaskService metaMaskService,
							  IWeb3Factory web3Factory,
							  INonceServiceFactory nonceServiceFactory,
							  HubConnection hubConnection,
							  ConfigurationBase configuration,
							  LunarAppState appState,
							  NavigationManager uriHelper,
							  IHttpClientFactory httpClientFactory) : base(uriHelper, httpClientFactory, configuration, appState)
		{
			Ensure.ArgumentNotNull(httpClientFactory, nameof(httpClientFactory));
			Ensure.ArgumentNotNull(appState, nameof(appState));

			HubConnection = hubConnection;
			MetaMaskService = metaMaskService;
			Web3Factory = web3Factory;
			NonceServiceFactory = nonceServiceFactory;

			MintProgress = new MintProgress();

			TokensReceived = new List<int>();
			walletStatuses = new List<WalletStatus>();

			// Maps each hub method name to the MintState it sets, the severity it shows and its
			// payload type; a null type means the message carries no argument.
			var events = new Dictionary<string, (MintState MintState, Severity severity, Type paramType)>
			{
				{ "NftsReservationReceived", (MintState.NftReservationReceived, Severity.Progress, null) },
				{ "DepositTransactionLogged", (MintState.DepositTransactionLogged, Severity.Progress, null) },
				{ "DepositTransactionMined", (MintState.DepositMined, Severity.Progress, null) },
				{ "DepositTransactionVerified", (MintState.DepositVerified, Severity.Progress, null) },
				{ "MintTransactionStarted", (MintState.MintQueued, Severity.Progress, null) },
				{ "MintTransactionLogged", (MintState.MintTransactionLogged, Severity.Progress, null) },
				{ "MintTransactionVerified", (MintState.MintVerified, Severity.Progress, null) },
				{ "UnusedBalanceRefunded", (MintState.RefundMined, Severity.Warning, null) },
				{ "UserRegistrationFailed", (MintState.UserRegistrationFailed, Severity.Error, null) },
				{ "WalletCanMintFailed", (MintState.WalletCanMintFailed, Severity.Error, typeof(string)) },
				{ "NftsReservationFailed", (MintState.NftReservationFailed, Severity.Error, typeof(string)) },
				{ "DepositTransactionFailed", (MintState.DepositTransactionFailed, Severity.Error, typeof(string)) },
				{ "DepositTransactionLoggingFailed", (MintState.DepositTransactionLoggingFailed, Severity.Error, null) },
				{ "MintTransactionFailed", (MintState.MintFailed, Severity.Error, typeof(string)) },
				{ "ProcessCompleted", (MintState.TransactionComplete, Severity.Info, typeof(int)) }
			};


			foreach (var state in events)
			{
				// Picks the On overload by payload type, so each hub message is bound with the
				// argument shape the server sends.
				if (state.Value.paramType == typeof(string))
				{
					HubConnection.On<string>(state.Key, (value) =>
					{
						MintProgress.Severity = state.Value.severity;
						// Keeps only the text after the first " | ", so "code | message" shows as
						// "message"; text without the separator is shown whole.
						MintProgress.AdditionalDetails = value.Contains(" | ") ? value.Substring(value.IndexOf(" | ") + 3, value.Length - (value.IndexOf(" | ") + 3)) : value;
						MintState = state.Value.MintState;
					});
				}
				else if (state.Value.paramType == typeof(int))
				{
					HubConnection.On<int>(state.Key, (value) =>
					{
						MintProgress.Severity = state.Value.severity;
						MintProgress.AdditionalDetails = value.ToString();
						MintState = state.Value.MintState;
					});
				}
				else
				{
					HubConnection.On(state.Key, () =>
					{
						MintProgress.Severity = state.Value.severity;
						MintProgress.AdditionalDetails = String.Empty;
						MintState = state.Value.MintState;
					});
				}
			}

			HubConnection.On("UserRegistered", () =>
			{
				MintState = MintState.UserRegistered;
			});

			// A failed registration stops here; a successful one marks the cached wallet
			// registered and starts the balance check, which feeds the can-mint request.
			HubConnection.On<WalletRegistrationResult>("WalletRegistrationFinished", async (result) =>
			{
				MintState = result.WasSuccessful ? MintState.WalletRegistered : MintState.WalletRegistrationFailed;

				if (!result.WasSuccessful)
				{
					return;
				}

				var wallet = walletStatuses.Where(c => c.Address == result.Address).FirstOrDefault();
				if (wallet == null)
				{
					Console.WriteLine("Wallet was null.");
					return;
				}

				wallet.IsRegistered = true;
				GetWalletBalance();
			});

			// The reply sets the requested quantity to the full allowance; a count of 0 means this
			// wallet has used its allocation.
			HubConnection.On<int>("WalletCanMint", (tokenCount) =>
			{
				var oldTokenCount = CurrentWalletStatus.TokensAllowed;

				QuantityRequested = tokenCount;
				CurrentWalletStatus.TokensAllowed = tokenCount;

				if (tokenCount == 0)
				{
					MintState = MintState.WalletAllocationLimitReached;
				}
				else
				{
					CurrentWalletStatus.AllowState = WalletAllowState.Allowed;
					MintState = MintState.WalletCanMint;

					// Gas and affordability are recomputed only when the allowance changed or the
					// balance moved since the last calculation.
					if (oldTokenCount != CurrentWalletStatus.TokensAllowed || wasBalanceDirty)
					{
						CalculateNftsPossibleFromBalance();
					}
				}
			});

			HubConnection.On<Guid>("NftsReserved", (transactionId) =>
			{
				MintProgress.AdditionalDetails = QuantityRequested.ToString();
				MintState = MintState.NftsReserved;
				// Sends the deposit with the gas estimated for TokensAllowed; SubmitDeposit
				// divides that total by the quantity reserved.
				SubmitDeposit(transactionId, QuantityRequested, CurrentWalletStatus.EstimatedGas);
			});

			HubConnection.On<int>("MintTransactionMined", (issuedTokenCount) =>
			{
				MintState = MintState.MintMined;
			});

			HubConnection.On<int>("DepositTransactionAcknowledged", (attemptsCount) =>
			{
				MintProgress.Severity = Severity.Progress;
				// The hub sends the attempt number; 5 minus it gives the waits left. Attempt 1
				// gives "4", which the text switch treats as the first acknowledgement.
				MintProgress.AdditionalDetails = (5 - attemptsCount).ToString();
				// When the state repeats, the change is raised by hand so the display text is
				// rebuilt with the new count.
				if (MintState == MintState.DepositTransactionAcknowledged)
				{
					RaisePropertyChanged(() => MintState);
				}
				else
				{
					MintState = MintState.DepositTransactionAcknowledged;
				}
			});

			HubConnection.On<int>("MintTransactionAcknowledged", (attemptsCount) =>
			{
				MintProgress.Severity = Severity.Progress;
				MintProgress.AdditionalDetails = (5 - attemptsCount).ToString();
				if (MintState == MintState.MintTransactionAcknowledged)
				{
					RaisePropertyChanged(() => MintState);
				}
				else
				{
					MintState = MintState.MintTransactionAcknowledged;
				}
			});

			// Each issued token id is added to TokensReceived, whose count the TransactionComplete
			// text reports; unsuccessful results are ignored.
			HubConnection.On<TokenIssuedResult>("TokenIssuedToRequestor", (tokenIssuedResult) =>
			{
				if (tokenIssuedResult.Success)
				{
					TokensReceived.Add(tokenIssuedResult.TokenId);

					MintProgress.AdditionalDetails = tokenIssuedResult.TokenId.ToString();
					if (MintState == MintState.TokenIssued)
					{
						RaisePropertyChanged(() => MintState);
					}
					else
					{
						MintState = MintState.TokenIssued;
					}
				}
			});

			HubConnection.On<string>("WalletNotAllowListed", (walletAddress) =>
			{
				// Marking the cached wallet NotAllowed lets a later switch back to this account
				// stop at the allowlist check without another hub call.
				walletStatuses.Where(c => c.Address == walletAddress).FirstOrDefault().AllowState = WalletAllowState.NotAllowed;
				MintState = MintState.WalletNotAllowlisted;
			});

			HubConnection.On<int>("TokenSupplyScarce", remainingSupply =>
			{
				TokenSupply = remainingSupply;
			});

			HubConnection.On("TokenSupplyExhausted", () =>
			{
				TokenSupply = 0;
			});

			// Clears the current sale and re-renders directly, since AppState changes are not
			// routed through MintState.
			HubConnection.On("NoCurentSale", () =>
			{
				AppState.CurrentSale = null;
				StateHasChanged.Action();
			});

			//SECTION: PROPERTY LISTENERS
			PropertyChanged += IndexViewModel_PropertyChanged;
			AppState.PropertyChanged += AppState_PropertyChanged;

			//Set up MetaMask event listeners
			IMetaMaskService.AccountChangedEvent += MetaMaskService_AccountChangedEvent;
			IMetaMaskService.ChainChangedEvent += MetaMaskService_ChainChangedEvent;
		}

		/// <summary>
		/// Runs on every property change of this view model, including the many MintState
		/// assignments, and always ends by re-rendering.
		/// </summary>
		private void IndexViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(MintState):

					Console.WriteLine($"MintState: {Enum.GetName(MintState)}");

					MintProgress.DisplayText = MintState switch
					{
						MintState.UserRegistrationStarted => "Checking Lunar Account registration...",
						MintState.WalletConnected => "Registering Wallet with Lunar BlazarChain...",
						MintState.WalletRegistrationStarted => "Registering the selected Wallet address with Lunar BlazarChain...",
						MintState.WalletRegistered => "Wallet registered successfully.",
						MintState.CanWalletMintStarted => "Checking how many NFTs this wallet address can mint...",
						MintState.BalanceCheckRequested => "MetaMask is retrieving your wallet balance...",
						MintState.BalanceVerified => "MetaMask balance retrieved successfully.",
						MintState.NftCalculationStarted => "BlazarChain is calculating how many NFTs you can purchase...",
						MintState.NftReservationInitiated => $"We're telling Lunar BlazarChain to reserve {QuantityRequested} Crystal NFTs...",
						MintState.NftReservationReceived => "Lunar BlazarChain has received your NFT reservation...",
						MintState.NftsReserved => $"We've reserved {MintProgress.AdditionalDetails} NFTs for you. Crafting your MetaMask deposit...",
						MintState.DepositTransactionStarted => $"We're preparing your Deposit transaction...",
						MintState.DepositTransactionSent => $"MetaMask transmitted your Deposit. Updating the details in BlazarChain...",
						MintState.DepositTransactionLogged => $"We're telling BlazarChain to watch the {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} for your deposit. Almost there! (Stay on target)",
						MintState.DepositTransactionAcknowledged => MintProgress.AdditionalDetails switch
						{
							"4" => $"BlazarChain has started watching the {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} for your deposit. The rest of the process from here will usually take 2-3 minutes.",
							_ => $"BlazarChain is continuing to watch the {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} for your deposit. We will wait {(MintProgress.AdditionalDetails == "1" ? "" : "up to ")}{MintProgress.AdditionalDetails} more {"times".ToQuantity(int.Parse(MintProgress.AdditionalDetails), ShowQuantityAs.None)}."
						},
						MintState.DepositMined => $"The first {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} node has mined your deposit. Waiting for validation...",
						MintState.DepositVerified => $"Your deposit has been mined by enough nodes to be considered valid. Preparing to queue your {this.AppState.AssetCollectionChain.AssetCollection.DisplayName} airdrop.",
						MintState.MintQueued => $"BlazarChain is queuing your {this.AppState.AssetCollectionChain.AssetCollection.DisplayName} airdrop to the {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName}.",
						MintState.MintTransactionAcknowledged => MintProgress.AdditionalDetails switch
						{
							"4" => $"BlazarChain has started processing your {this.AppState.AssetCollectionChain.AssetCollection.DisplayName} airdrop.",
							_ => $"BlazarChain has restarted processing your {this.AppState.AssetCollectionChain.AssetCollection.DisplayName} airdrop. We will wait {(MintProgress.AdditionalDetails == "1" ? "" : "up to ")}{MintProgress.AdditionalDetails} more {"times".ToQuantity(int.Parse(MintProgress.AdditionalDetails), ShowQuantityAs.None)}."
						},
						MintState.MintTransactionLogged => $"We're telling BlazarChain to watch the {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} for your airdrop.",
						MintState.MintMined => $"The first {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} node has mined your {this.AppState.AssetCollectionChain.AssetCollection.DisplayName} airdrop. Waiting for validation...",
						MintState.MintVerified => $"Your {this.AppState.AssetCollectionChain.AssetCollection.DisplayName} have been mined by enough nodes to be considered valid.",
						MintState.TokenIssued => $"Oh, what's this? Looks like another {this.AppState.AssetCollectionChain.AssetCollection.DisplayName.Singularize()}. It must be yours! (hands you Meteorite #{MintProgress.AdditionalDetails})",
						MintState.UserRegistrationFailed => $"BlazarChain could not register your user account. {discordInstructions}",
						MintState.MetaMaskNotInstalled => "MetaMask is not installed. If you're on Desktop, please install MetaMask and refresh the page. On Mobile, please use the browser that is built into the MetaMask app.",
						MintState.MetaMaskConnectionRejected => "You rejected the MetaMask connection. Maybe don't do that again?",
						MintState.WalletRegistrationFailed => $"Your wallet registration failed. {discordInstructions}",
						MintState.WalletNotAllowlisted => $"This wallet is not on the Allowlist (Whitelist) for this sale. Maybe try another account?",
						MintState.WalletCanMintFailed => $"{MintProgress.AdditionalDetails} {discordInstructions}",
						MintState.WalletAllocationLimitReached => $"You've minted all the {this.AppState.AssetCollectionChain.AssetCollection.DisplayName.Singularize()} NFTs you can from this wallet. Congrats! Head to our supported marketplaces to snag more on the secondary market.",
						MintState.BalanceInsufficient => $"You’ll need {CurrentWalletStatus.BalanceVerifiedDetails?.AdditionalCryptoNeededForMax} more {CurrentWalletStatus.BalanceVerifiedDetails?.ShortName} for this transaction.",
						MintState.NftCalculationFailed => $"Could not calculate the number of NFTs you're allowed to buy. {discordInstructions}",
						MintState.NftReservationFailed => $"{MintProgress.AdditionalDetails} {discordInstructions}",
						MintState.DepositTransactionFailed => "The deposit request failed. Please refresh the page and try again.",
						MintState.DepositTransactionLoggingFailed => $"BlazarChain did not like something about the Deposit. {discordInstructions}",
						MintState.MintFailed => $"Your NFTs failed to mint. The blockchain returned: '{MintProgress.AdditionalDetails}'. {discordInstructions}",
						MintState.BlockchainUnavailable => $"Lunar BlazarChain is working, but the {this.AppState.AssetCollectionChain.ChainNetwork.DisplayName} is not responding to our requests. Please try refreshing the page in a few minutes.",
						MintState.TransactionComplete => $"You've successfully minted {TokensReceived.Count} {this.AppState.AssetCollectionChain.AssetCollection.DisplayName.Singularize()} {"NFTs".ToQuantity(TokensReceived.Count, ShowQuantityAs.None)}!",
						_ => ""
					};

					// Replaces any severity a hub handler set just before; states not listed here,
					// such as NftCalculationComplete or WalletCanMint, get Severity.None.
					MintProgress.Severity = MintState switch
					{
						MintState.UserRegistrationStarted => Severity.Progress,
						MintState.WalletConnected => Severity.Progress,
						MintState.WalletRegistrationStarted => Severity.Progress,
						MintState.WalletRegistered => Severity.Progress,
						MintState.CanWalletMintStarted => Severity.Progress,
						MintState.BalanceCheckRequested => Severity.Progress,
						MintState.BalanceVerified => Severity.Progress,
						MintState.NftCalculationStarted => Severity.Progress,
						MintState.NftReservationInitiated => Severity.Progress,
						MintState.NftReservationReceived => Severity.Progress,
						MintState.NftsReserved => Severity.Progress,
						MintState.DepositTransactionStarted => Severity.Progress,
						MintState.DepositTransactionSent => Severity.Progress,
						MintState.DepositTransactionLogged => Severity.Progress,
						MintState.DepositTransactionAcknowledged => Severity.Progress,
						MintState.DepositMined => Severity.Progress,
						MintState.DepositVerified => Severity.Progress,
						MintState.MintQueued => Severity.Progress,
						MintState.MintTransactionAcknowledged => Severity.Progress,
						MintState.MintTransactionLogged => Severity.Progress,
						MintState.MintMined => Severity.Progress,
						MintState.MintVerified => Severity.Progress,
						MintState.TokenIssued => Severity.Progress,
						MintState.TransactionComplete => Severity.Info,
						MintState.UserRegistrationFailed => Severity.Error,
						MintState.MetaMaskNotInstalled => Severity.Error,
						MintState.MetaMaskConnectionRejected => Severity.Error,
						MintState.WalletRegistrationFailed => Severity.Error,
						MintState.WalletNotAllowlisted => Severity.Error,
						MintState.WalletCanMintFailed => Severity.Error,
						MintState.WalletAllocationLimitReached => Severity.Warning,
						MintState.BalanceInsufficient => Severity.Error,
						MintState.NftCalculationFailed => Severity.Error,
						MintState.NftReservationFailed => Severity.Error,
						MintState.DepositTransactionFailed => Severity.Error,
						MintState.DepositTransactionLoggingFailed => Severity.Error,
						MintState.MintFailed => Severity.Error,
						MintState.BlockchainUnavailable => Severity.Error,
						_ => Severity.None
					};
					break;
				// Keeps the extra-crypto-needed figure in step with the quantity picker, which the
				// BalanceInsufficient text reads.
				case nameof(QuantityRequested):
					if (CurrentWalletStatus != null)
					{
						CurrentWalletStatus.BalanceVerifiedDetails?.UpdateAdditionalNeeded(QuantityRequested);
					}
					break;
			}

			//This should only capture state changes
			StateHasChanged.Action();
		}

		/// <summary>
		/// Re-renders only for sale changes; other AppState properties are ignored here.
		/// </summary>
		private void AppState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(LunarAppState.CurrentSale):
				case nameof(LunarAppState.NextSaleStatus):
					StateHasChanged.Action();
					break;
			}
		}

		/// <summary>
		/// Ignored until a wallet is selected. Setting the wallet's ChainId goes through
		/// WalletStatus_PropertyChanged, which starts a fresh balance check.
		/// </summary>
		private async Task MetaMaskService_ChainChangedEvent((long chainId, Chain chain) arg)
		{
			if (CurrentWalletStatus == null)
			{
				return;
			}

			CurrentChainId = (int)arg.chain;
			CurrentWalletStatus.ChainId = CurrentChainId;
			Console.WriteLine($"ClainId: {CurrentChainId}");

			//This will trigger a state change update
		}

		/// <summary>
		/// An empty address means MetaMask disconnected every account, so the cache and current
		/// wallet are dropped and the flow goes back to the registered-user state.
		/// </summary>
		private async Task MetaMaskService_AccountChangedEvent(string arg)
		{
			if (String.IsNullOrWhiteSpace(arg))
			{
				walletStatuses = new List<WalletStatus>();
				CurrentWalletStatus = null;

				MintState = MintState.UserRegistered;
				return;
			}

			if (CurrentWalletStatus != null)
			{
				// Saves the outgoing wallet's progress so it can be restored if the user switches
				// back.
				CurrentWalletStatus.LastMintState = MintState;
			}
			// Addresses are lowercased so the cache and the hub's reply addresses match whatever
			// case MetaMask used.
			arg = arg.ToLower();

			var wallet = walletStatuses.Where(c => c.Address == arg).FirstOrDefault();
			if (wallet == null)
			{
				wallet = new WalletStatus() { Address = arg, IsConnected = true };
				// Subscribed with a weak event, so the cached wallet does not hold this view model
				// alive.
				WeakEvent.PropertyChanged.Add(wallet, WalletStatus_PropertyChanged);
				walletStatuses.Add(wallet);
			}

			CurrentWalletStatus = wallet;

			// An unregistered wallet waits for the WalletRegistrationFinished reply, which starts
			// the balance check itself.
			if (!CurrentWalletStatus.IsRegistered)
			{
				HubConnection.InvokeAsync("ClientRegisterWalletAddress", CurrentWalletStatus.Address);
				MintState = MintState.WalletRegistrationStarted;
				return;
			}

			if (CurrentWalletStatus.AllowState == WalletAllowState.NotAllowed)
			{
				MintState = MintState.WalletNotAllowlisted;
				return;
			}

			// The wallet's own state comes back; the balance check keeps it when the balance is unchanged.
			MintState = CurrentWalletStatus.LastMintState;
			GetWalletBalance();
		}

		/// <summary>
		/// A chain change rereads the balance; a balance change asks the hub how many tokens the
		/// wallet may mint, whose reply is WalletCanMint.
		/// </summary>
		private void WalletStatus_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(WalletStatus.ChainId):
					GetWalletBalance();
					break;
				case nameof(WalletStatus.Balance):
					wasBalanceDirty = true;
					HubConnection.InvokeAsync("ClientCanUserMint", CurrentWalletStatus.Address);
					MintState = MintState.CanWalletMintStarted;
					break;
			}

			//This will capture subtle differences in the wallet status
			StateHasChanged.Action();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Skips when a check is already running, the address is blank or the chains differ. The
		/// result is an RPC hex string, so "0x..." loses its "x" before parsing.
		/// </summary>
		public async Task GetWalletBalance()
		{
			if (CurrentWalletStatus.IsCheckingBalance || String.IsNullOrWhiteSpace(CurrentWalletStatus.Address) || !IsCorrectChain)
			{
				return;
			}

			try
			{
				var previousState = MintState;
				MintState = MintState.BalanceCheckRequested;

				CurrentWalletStatus.IsCheckingBalance = true;

				// Removing the "x" leaves a leading zero, which keeps the hex parse non-negative:
				// "0xff" becomes "0ff", which is 255, while "ff" alone would parse as -1.
				var hexBalanceString = (await MetaMaskService.GenericRpc("eth_getBalance", CurrentWalletStatus.Address, "latest")).ToString().Remove(1, 1);
				var balance = BigInteger.Parse(hexBalanceString, NumberStyles.AllowHexSpecifier);
				// ChainId is set while IsCheckingBalance is still true, so the balance check this
				// triggers through the ChainId listener returns at the guard.
				CurrentWalletStatus.ChainId = CurrentChainId;
				CurrentWalletStatus.IsCheckingBalance = false;
				MintState = MintState.BalanceVerified;

				// Only a changed balance is assigned, and only that starts the can-mint request;
				// an unchanged balance puts back the state from before the check.
				if (CurrentWalletStatus.Balance != balance)
				{
					CurrentWalletStatus.Balance = balance;
				}
				else
				{
					MintState = previousState;
				}
			}
			catch (JSException)
			{
				// A JavaScript failure from MetaMask is shown as the chain not responding.
				CurrentWalletStatus.IsCheckingBalance = false;
				MintState = MintState.BlockchainUnavailable;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				CurrentWalletStatus.IsCheckingBalance = false;
				// Any other failure marks the balance as -1 before BalanceInsufficient is set; if
				// WalletStatus raises that change, the can-mint request starts first and its state
				// is then overwritten.
				CurrentWalletStatus.Balance = -1;
				MintState = MintState.BalanceInsufficient;
			}
		}

		/// <summary>
		/// Stops early when MetaMask is missing or the user refuses the connection. Otherwise it
		/// loads the selected account through the account-change handler, then reads the chain,
		/// which drives the balance check.
		/// </summary>
		public async Task InitiateWalletConnection()
		{
			bool hasMetaMask = await MetaMaskService.HasMetaMask();
			if (!hasMetaMask)
			{
				MintState = MintState.MetaMaskNotInstalled;
				return;
			}

			// Event listening is turned on before connecting, so account and chain changes raised
			// during the connection reach the static handlers.
			await MetaMaskService.ListenToEvents();

			//Ask if the site is already connected to MetaMask
			bool isSiteConnected = await MetaMaskService.IsSiteConnected();
			if (!isSiteConnected)
			{
				try
				{
					await MetaMaskService.ConnectMetaMask();
				}
				catch (Exception)
				{
					MintState = MintState.MetaMaskConnectionRejected;
					return;
				}
			}

			if (CurrentWalletStatus == null)
			{
				string address = await MetaMaskService.GetSelectedAddress();
				await MetaMaskService_AccountChangedEvent(address);
			}

			CurrentWalletStatus.IsConnected = isSiteConnected;
			MintState = MintState.WalletConnected;
			await GetSelectedChain();
		}

		/// <summary>
		/// Clearing TokensReceived makes the completion count cover only this run; the hub's
		/// NftsReserved reply continues the flow into SubmitDeposit.
		/// </summary>
		public async Task InitiateDepositTransaction()
		{
			TokensReceived.Clear();
			HubConnection.InvokeAsync("ClientReserveNfts", CurrentWalletStatus.Address, QuantityRequested);
			MintState = MintState.NftReservationInitiated;
		}

		/// <summary>
		/// Estimates gas for one deposit, scales it to the allowance and stores the affordability
		/// details on the wallet.
		/// </summary>
		internal async Task CalculateNftsPossibleFromBalance()
		{
			// A failure below ends in NftCalculationFailed; a node that does not answer the gas
			// estimate ends in BlockchainUnavailable.
			MintState = MintState.NftCalculationStarted;

			try
			{
				HexBigInteger depositGasEstimate = default;
				var web3 = Web3Factory.Create(AppState.AssetCollectionChain.ChainNetwork.PrimaryRpcUrl);
				var depositHandler = web3.Eth.GetContractTransactionHandler<NethereumFunctions.DepositFunction>();

				// The sale's mint price in wei, used both for the balance threshold and for the
				// estimated deposit value.
				BigInteger mintPriceInWei = Web3.Convert.ToWei(new BigDecimal(AppState.CurrentSale.MintPrice.Value, false));

				// Gas is estimated on the node only when the balance covers the price plus twice
				// the fixed fallback gas value; otherwise that fallback is used without a call.
				if (CurrentWalletStatus.Balance > mintPriceInWei + new HexBigInteger("0x7a36") + new HexBigInteger("0x7a36"))
				{
					try
					{
						NethereumFunctions.DepositFunction deposit = new NethereumFunctions.DepositFunction()
						{
							FromAddress = CurrentWalletStatus.Address,
							AmountToSend = mintPriceInWei
						};
						depositGasEstimate = await depositHandler.EstimateGasAsync(AppState.AssetCollectionChain.ContractAddress, deposit);
					}
					catch (RpcClientTimeoutException rpcEx1)
					{
						Console.WriteLine(rpcEx1.Message);
						MintState = MintState.BlockchainUnavailable;
						return;
					}
					catch (RpcClientUnknownException rpcEx2)
					{
						Console.WriteLine(rpcEx2.Message);
						MintState = MintState.BlockchainUnavailable;
						return;
					}
					catch (Exception ex)
					{
						// Failures other than timeouts or unknown RPC errors fall back to the
						// fixed value instead of ending the calculation.
						depositGasEstimate = new HexBigInteger("0x7a36");
					}
				}
				else
				{
					depositGasEstimate = new HexBigInteger("0x7a36");
				}

				//This has to be multiplied by 2, since the deposit and mint transactions are calculated at the same time.
				CurrentWalletStatus.EstimatedGas = depositGasEstimate.Value * (CurrentWalletStatus.TokensAllowed * 2);

				// Built from network short name, per-wallet purchase cap, balance, unit price,
				// total gas and allowance; UpdateAdditionalNeeded then sizes the shortfall for the
				// quantity currently requested.
				var details = new BalanceVerifiedDetails(AppState.AssetCollectionChain.ChainNetwork.ShortName,
																					AppState.CurrentSale.MaxPurchasePerWallet,
																					CurrentWalletStatus.Balance,
																					mintPriceInWei,
																					CurrentWalletStatus.EstimatedGas,
																					CurrentWalletStatus.TokensAllowed);
				details.UpdateAdditionalNeeded(quantityRequested);


				wasBalanceDirty = false;
				CurrentWalletStatus.BalanceVerifiedDetails = details;

				// A result of zero affordable NFTs is shown as an insufficient balance.
				MintState = details.MaxNftsAllowed < 1 ? MintState.BalanceInsufficient : MintState.NftCalculationComplete;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				MintState = MintState.NftCalculationFailed;
			}
		}

		/// <summary>
		/// The chain read at connect time goes through the same handler as a MetaMask chain change.
		/// </summary>
		internal async ValueTask GetSelectedChain()
		{
			var chain = await MetaMaskService.GetSelectedChain();
			MetaMaskService_ChainChangedEvent(chain);
		}

		/// <summary>
		/// Sends one MetaMask deposit covering price and gas for the reserved quantity, then
		/// reports the hash and the hub's transaction id back to the hub.
		/// </summary>
		internal async Task SubmitDeposit(Guid transactionId, int tokensRequested, BigInteger estimatedGas)
		{
			try
			{
				// Example: gas estimate G with 3 tokens allowed gives EstimatedGas 6G; reserving 2
				// gives 3G each, so the value sent is 2 times the price plus 6G. A quantity of 0
				// throws here and ends in DepositTransactionFailed.
				var depositTransactionGas = estimatedGas / tokensRequested;

				var web3 = Web3Factory.Create(AppState.AssetCollectionChain.ChainNetwork.PrimaryRpcUrl);

				NethereumFunctions.DepositFunction deposit = new NethereumFunctions.DepositFunction()
				{
					FromAddress = CurrentWalletStatus.Address,
					AmountToSend = tokensRequested * Web3.Convert.ToWei(new BigDecimal(AppState.CurrentSale.MintPrice.Value, false)) + tokensRequested * depositTransactionGas
				};

				var transactionHash = await MetaMaskService.SendTransaction(web3,
																				NonceServiceFactory,
																				CurrentWalletStatus.ChainId,
																				AppState.AssetCollectionChain.ContractAddress,
																				deposit);

				HubConnection.InvokeAsync("ClientCompleteDeposit", AppState.AssetCollectionChain.Id, transactionId, transactionHash);
				MintState = MintState.DepositTransactionSent;
			}
			catch (RpcClientTimeoutException rpcEx1)
			{
				Console.WriteLine(rpcEx1.Message);
				MintState = MintState.BlockchainUnavailable;
			}
			catch (RpcClientUnknownException rpcEx2)
			{
				Console.WriteLine(rpcEx2.Message);
				MintState = MintState.BlockchainUnavailable;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				MintState = MintState.DepositTransactionFailed;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The MetaMask events are static on IMetaMaskService, so leaving them subscribed would
		/// keep this view model reachable after the page is gone.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();

			PropertyChanged -= IndexViewModel_PropertyChanged;
			AppState.PropertyChanged -= AppState_PropertyChanged;
			IMetaMaskService.AccountChangedEvent -= MetaMaskService_AccountChangedEvent;
			IMetaMaskService.ChainChangedEvent -= MetaMaskService_ChainChangedEvent;
		}

		#endregion
	}
}
