/*
 * Holds one string constant used as the name of a custom property.
 */
namespace WSObjects
{
    public static class CustomPropertyTypes
    {
        public const string EACUSTOMPROP_LASTFMAAUDITDATE = "Last FMAudit";
    }
}
