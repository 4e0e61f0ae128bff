/*
 * Outcome of one marking check, created through Success or Fail; only SuggestedPrice, Inst and
 * Version have public setters, which MarkingCheckService fills after creation.
 */
using BralaZa.LandeNor.Piot;

public class MarkingCheckResult
{
    public bool AllowSale { get; private set; }

    public string Message { get; private set; }

    public bool IsOffline { get; private set; }

    public bool IsEmergency { get; private set; }

    public decimal? SuggestedPrice { get; set; }

    public string RequestId { get; private set; }
    public long? RequestTimestamp { get; private set; }
    public string Inst { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// Built only for offline results that carry a request id. RequestId "abc", timestamp 123, Inst
    /// "x" and Version "2" give "UUID=abc&amp;Time=123&amp;Inst=x&amp;Ver=2"; a null timestamp or
    /// Inst leaves the text after its = empty.
    /// </summary>
    public string IndustryInfo
    {
        get
        {
            if (!IsOffline)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(RequestId))
            {
                return null;
            }

            return $"UUID={RequestId}&Time={RequestTimestamp}&Inst={Inst}&Ver={Version}";
        }
    }
    public TspiotCodeResult RawResult { get; private set; }

    /// <summary>
    /// Always allows the sale; isEmergency only changes the message and the IsEmergency flag.
    /// </summary>
    public static MarkingCheckResult Success(
        TspiotCodeResult raw,
        bool isOffline,
        string requestId,
        long? requestTimestamp,
        bool isEmergency = false)
    {
        return new MarkingCheckResult
        {
            AllowSale = true,
            RawResult = raw,
            IsOffline = isOffline,
            IsEmergency = isEmergency,
            RequestId = requestId,
            RequestTimestamp = requestTimestamp,
            Message = isEmergency ? "Аварийный режим. Продажа разрешена." : "Продажа разрешена."
        };
    }

    /// <summary>
    /// Always denies the sale and clears IsEmergency, whatever the caller passes.
    /// </summary>
    public static MarkingCheckResult Fail(string message, TspiotCodeResult raw = null, bool isOffline = false, string requestId = null, long? requestTimestamp = null)
    {
        return new MarkingCheckResult
        {
            AllowSale = false,
            Message = message,
            RawResult = raw,
            IsOffline = isOffline,
            IsEmergency = false,
            RequestId = requestId,
            RequestTimestamp = requestTimestamp
        };
    }
}
