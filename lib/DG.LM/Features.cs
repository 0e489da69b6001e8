namespace DG.LM
{
    /// <summary>Licensed feature ids, as the licence server knows them.</summary>
    public static class Features
    {
        public const int cpPublicAPI = 1;
    }
}
