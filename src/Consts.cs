/*
 * Names of the shared SIS lists holding the source item, the target items and a selection awaiting
 * its attribute check.
 */
namespace Cadcorp.CopyAttributes
{
    public static class Consts
    {
        // Button attribute lists
        public const string COPY_FROM = "*CopyAttributes.CopyFrom";
        public const string PASTE_TO = "*CopyAttributes.PasteTo";
        public const string TMP_NEW_FEATURE = "*CopyAttributes.CheckNewForAttributes_TMP";
    }
}
