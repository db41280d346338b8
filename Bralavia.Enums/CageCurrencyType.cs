namespace Bralavia.Enums
{
    /// <summary>Currency types of the cage</summary>
    public enum CageCurrencyType
    {
        FeatureCHIP_HandPays = 1000
    }
}
