// Stand-in of the TalkingData Game Analytics SDK (TDGAVirtualCurrency, TDGAItem): analytics reports that
// went to TalkingData's servers. Here they are only written to the log.
using UnityEngine;

public static class TDGAVirtualCurrency
{
    public static void OnReward(double currencyAmount, string reason)
    {
        Debug.Log("[TalkingData] reward " + currencyAmount + " (" + reason + ")");
    }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency)
    {
        Debug.Log("[TalkingData] purchase " + item + " x" + itemNumber + " for " + priceInVirtualCurrency);
    }
}
