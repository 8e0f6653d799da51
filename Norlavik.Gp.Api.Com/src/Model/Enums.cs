/*
 * Defines the integer codes that IClienteNorlavik methods return or take. Callers compare by
 * casting, as in codigo == (int)ResponseCode.Success, so these explicit values must not change.
 */
namespace Norlavik.Gp.Api.Com.Model
{
    public enum ResponseCode
    {
        /// <summary>
        /// Success is 0, so any non-zero return code is a failure of some kind.
        /// </summary>
        Success = 0,
        NotAuthenticated = 1,
        NorlavikGpPlusInitializing = 2,
        NamedPipeConnectionError = 3,
        PreviousPaymentNotFinalized = 4,
        MultiTefSessionInProgress = 5
    }

    public enum RequestType
    {
        Payment = 1,
        Administrative = 2,
        FinishPaymentSession = 3,
        SendParameter = 7
    }

    public enum ResponseType
    {
        Approved = 1,
        Denied = 2,
        ShowMessage = 3,
        RequestData = 4,
        Authentication = 5,
        PinpadInput = 6
    }

    /// <summary>
    /// 1 keeps approved payments pending for more cards, while 2 and 3 settle every pending payment
    /// at once.
    /// </summary>
    public enum FinishTefSessionAction
    {
        WaitingMoreMultiTefPayments = 1,
        ConfirmPayments = 2,
        UndoPayments = 3
    }

    public enum ReceiptType
    {
        Customer = 1,
        Merchant = 2,
        Both = 3
    }

    public enum OperationAction
    {
        Confirm = 1,
        Cancel = 2
    }

    public enum PinpadInputType
    {
        Cpf = 1,
        Phone = 2
    }
}
