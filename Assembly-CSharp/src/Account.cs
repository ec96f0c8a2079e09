/*
 * Data for one spending account: its tag, its CurrentProfitPercent (0.5 unless another value is
 * given) and an estimated balance.
 */
using Cyrotor;
using Cyrotor.Xml.Serialization;
using XmlReader = Cyrotor.Xml.XmlReader;
using XmlWriter = Cyrotor.Xml.XmlWriter;

public class Account
{
    public Account(StaticString accountTag, float percent = 0.5f)
    {
        AccountTag = accountTag;
        CurrentProfitPercent = percent;
    }

    public StaticString AccountTag { get; set; }

    public float CurrentProfitPercent { get; set; }

    public float EstimatedBalance { get; set; }
}
