namespace GarroLio.LunarMint.Blazor.Client
{
    /// <summary>
    /// The steps of a mint, in order. The reservation, deposit and mint states lie between
    /// <see cref="ContractTransaction"/> and <see cref="MintState1000"/>; the end and failure states
    /// come after it.
    /// </summary>
    public enum MintState
    {
        UserRegistrationStarted = 0,
        UserRegistered,
        WalletConnected,
        WalletRegistrationStarted,
        WalletRegistered,
        CanWalletMintStarted,
        WalletCanMint,
        BalanceCheckRequested,
        BalanceVerified,
        NftCalculationStarted,
        NftCalculationComplete,

        ContractTransaction = 100,
        NftReservationInitiated,
        NftReservationReceived,
        NftsReserved,
        DepositTransactionStarted,
        DepositTransactionSent,
        DepositTransactionLogged,
        DepositTransactionAcknowledged,
        DepositMined,
        DepositVerified,
        MintQueued,
        MintTransactionAcknowledged,
        MintTransactionLogged,
        MintMined,
        MintVerified,
        TokenIssued,

        MintState1000 = 1000,
        TransactionComplete,
        RefundMined,
        UserRegistrationFailed,
        MetaMaskNotInstalled,
        MetaMaskConnectionRejected,
        WalletRegistrationFailed,
        WalletNotAllowlisted,
        WalletCanMintFailed,
        WalletAllocationLimitReached,
        BalanceInsufficient,
        NftCalculationFailed,
        NftReservationFailed,
        DepositTransactionFailed,
        DepositTransactionLoggingFailed,
        MintFailed,
        BlockchainUnavailable
    }
}
