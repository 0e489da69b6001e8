namespace DG.Utils
{
    /// <summary>Constants shared by the business objects.</summary>
    public static class Consts
    {
        /// <summary>An index that points at no element (no row, no distribution).</summary>
        public const int INDEX_INVALID = -1;
    }
}
