// Stand-in for the sale's server: the hub and the sale's bookkeeping (wallets, allowlist,
// per-wallet limit, supply, reservations, deposits checked on the node, token ids).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using GarroLio.Lunar.Core.Models;
using Microsoft.AspNetCore.SignalR;
using Nethereum.Web3;
using ZalraVia.BlazarChain.Core.Models;

namespace LunarMint.HubStandIn
{
    public class Sale
    {
        public readonly object Lock = new object();
        public readonly SaleSettings Settings;
        public readonly Guid Id = Guid.NewGuid();
        public readonly HashSet<string> Wallets = new HashSet<string>();
        public readonly Dictionary<string, int> Taken = new Dictionary<string, int>();
        public readonly Dictionary<Guid, (string Address, int Quantity)> Reservations = new Dictionary<Guid, (string, int)>();
        public int Left;
        public int NextTokenId = 1;

        public Sale(SaleSettings settings)
        {
            Settings = settings;
            Left = settings.Supply;
        }

        public bool IsAllowlisted(string address) => Settings.Allowlist.Length == 0 || Settings.Allowlist.Any(c => c.Equals(address, StringComparison.OrdinalIgnoreCase));

        /// <summary>How many more this wallet may mint: its own limit, within what is left.</summary>
        public int Allowed(string address) => Math.Min(Settings.MaxPerWallet - Taken.GetValueOrDefault(address), Left);
    }

    public class SaleHub : Hub
    {
        private readonly Sale sale;

        public SaleHub(Sale sale)
        {
            this.sale = sale;
        }

        private Task Send(string method, params object[] args) => Clients.Caller.SendCoreAsync(method, args);

        public AssetCollectionChain ClientGetAssetCollectionChain()
        {
            var settings = sale.Settings;
            var started = settings.StartTime == null || settings.StartTime <= DateTimeOffset.UtcNow;
            var summary = new AssetSaleSummary
            {
                DisplayName = settings.SaleName,
                MintPrice = settings.MintPrice,
                MaxPurchasePerWallet = settings.MaxPerWallet,
                NextDate = settings.StartTime,
                RequiresTimer = !started
            };
            return new AssetCollectionChain
            {
                Id = sale.Id,
                ContractAddress = settings.DepositAddress,
                ChainNetwork = new ChainNetwork { ChainId = settings.ChainId, DisplayName = settings.ChainName, ShortName = settings.ChainShortName, PrimaryRpcUrl = settings.RpcUrl },
                AssetCollection = new AssetCollection { DisplayName = settings.CollectionName },
                CurrentSale = started && sale.Left > 0 ? summary : null,
                NextSale = started ? null : summary
            };
        }

        public Task ClientRegisterUser() => Send("UserRegistered");

        public async Task ClientRegisterWalletAddress(string address)
        {
            address = address.ToLowerInvariant();
            lock (sale.Lock)
            {
                sale.Wallets.Add(address);
            }
            await Send("WalletRegistrationFinished", new WalletRegistrationResult { WasSuccessful = true, Address = address });
        }

        public async Task ClientCanUserMint(string address)
        {
            address = address.ToLowerInvariant();
            if (!sale.IsAllowlisted(address))
            {
                await Send("WalletNotAllowListed", address);
                return;
            }
            int allowed;
            lock (sale.Lock)
            {
                allowed = sale.Allowed(address);
            }
            await Send("WalletCanMint", allowed);
        }

        public async Task ClientReserveNfts(string address, int quantity)
        {
            address = address.ToLowerInvariant();
            await Send("NftsReservationReceived");
            string refusal = null;
            var reservationId = Guid.NewGuid();
            int left;
            lock (sale.Lock)
            {
                left = sale.Left;
                if (left == 0)
                {
                    refusal = "Sold out.";
                }
                else if (quantity > left)
                {
                    refusal = $"Only {left} NFTs are left.";
                }
                else if (!sale.IsAllowlisted(address))
                {
                    refusal = "This wallet is not on the allowlist.";
                }
                else if (quantity > sale.Allowed(address))
                {
                    refusal = $"This wallet may mint {sale.Allowed(address)} more.";
                }
                else
                {
                    sale.Left = left -= quantity;
                    sale.Taken[address] = sale.Taken.GetValueOrDefault(address) + quantity;
                    sale.Reservations[reservationId] = (address, quantity);
                }
            }
            if (refusal != null)
            {
                await Send("NftsReservationFailed", $"Reservation of {quantity} refused | {refusal}");
                return;
            }
            await Send("NftsReserved", reservationId);
            if (left > 0)
            {
                await Send("TokenSupplyScarce", left);
            }
            else
            {
                await Send("TokenSupplyExhausted");
                await Send("NoCurentSale");
            }
        }

        public async Task ClientCompleteDeposit(Guid assetCollectionChainId, Guid transactionId, string transactionHash)
        {
            (string Address, int Quantity) reservation;
            lock (sale.Lock)
            {
                if (assetCollectionChainId != sale.Id || !sale.Reservations.Remove(transactionId, out reservation))
                {
                    reservation = default;
                }
            }
            if (reservation.Address == null)
            {
                await Send("DepositTransactionLoggingFailed");
                return;
            }
            await Send("DepositTransactionLogged");

            var settings = sale.Settings;
            var web3 = new Web3(settings.RpcUrl);
            Nethereum.RPC.Eth.DTOs.TransactionReceipt receipt = null;
            for (var attempt = 1; attempt <= settings.ReceiptAttempts && receipt == null; attempt++)
            {
                await Send("DepositTransactionAcknowledged", attempt);
                receipt = await web3.Eth.Transactions.GetTransactionReceipt.SendRequestAsync(transactionHash);
                if (receipt == null)
                {
                    await Task.Delay(settings.ReceiptPollMilliseconds);
                }
            }
            var transaction = receipt == null ? null : await web3.Eth.Transactions.GetTransactionByHash.SendRequestAsync(transactionHash);
            var price = Web3.Convert.ToWei(settings.MintPrice) * reservation.Quantity;
            var failure = receipt == null ? "No receipt was found for the deposit."
                : receipt.Status?.Value != BigInteger.One ? "The deposit failed on the chain."
                : !string.Equals(transaction.To, settings.DepositAddress, StringComparison.OrdinalIgnoreCase) ? "The deposit was sent to another address."
                : transaction.Value.Value < price ? $"The deposit pays less than {Web3.Convert.FromWei(price)} {settings.ChainShortName}."
                : null;
            if (failure != null)
            {
                await Send("DepositTransactionFailed", $"Deposit {transactionHash} refused | {failure}");
                return;
            }

            await Send("DepositTransactionMined");
            await Send("DepositTransactionVerified");
            await Send("MintTransactionStarted");
            await Send("MintTransactionAcknowledged", 1);
            await Send("MintTransactionLogged");
            await Send("MintTransactionMined", reservation.Quantity);
            await Send("MintTransactionVerified");
            int firstTokenId;
            lock (sale.Lock)
            {
                firstTokenId = sale.NextTokenId;
                sale.NextTokenId += reservation.Quantity;
            }
            for (var i = 0; i < reservation.Quantity; i++)
            {
                await Send("TokenIssuedToRequestor", new TokenIssuedResult { Success = true, TokenId = firstTokenId + i });
            }
            await Send("ProcessCompleted", reservation.Quantity);
        }
    }
}
