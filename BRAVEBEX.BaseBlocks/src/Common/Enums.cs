/*
 * Shared enumerations for account queries, bar prices, order state and type, position updates,
 * price side, and how much a stats request returns.
 */
namespace BRAVEBEX.BaseBlocks.Common
{
    public enum AccountInfoMode
    {
        Name,
        Company,
        Number,
        Currency,
        Leverage,
        StopoutLevel,
        StopoutMode,
        Digits,
        /// <summary>
        /// TrailingStop asks for Point as a string and parses it as a double, which turns a stop
        /// level in points into a price distance.
        /// </summary>
        Point,
        StopLevel,
        MinLot,
        LotStep,
        MaxLot,
        Balance,
        Credit,
        Equity,
        Profit,
        FreeMargin,
    }

    public enum BarPriceType
    {
        Open,
        High,
        Low,
        Close,
    }

    public enum OrderStatus
    {
        Requested,
        Openning,
        Filled,
        Failed,
        Cancelled,
        Closed,
    }

    public enum OrderType
    {
        MarketLong,
        MarketShort,
        PendingLong,
        PendingShort,
    }

    public enum PositionUpdateType
    {
        Unknown,
        /// <summary>
        /// TrailingStop sends UpdateStopLoss with the new stop price as the single updated value.
        /// </summary>
        UpdateStopLoss,
        UpdateTakeProfit,
        UpdatePrice,
        UpdateExpirationDate,
        CloseStopLoss,
        CloseTakeProfit,
        PartialClose,
        Close,
        Cancel,
        UpdateData,
    }

    public enum PriceTypes
    {
        Ask,
        Bid,
    }

    public enum StatLevel
    {
        Critical,
        Important,
        Everything,
    }
}
