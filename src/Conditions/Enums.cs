/*
 * Option sets read by conditions: how a list of conditions combines, and how dates, sizes, file
 * types and text are compared.
 */
namespace FileJugglerCore.Conditions
{
    public enum ConditionListType
    {
        All,
        Any
    }

    public enum Comparison
    {
        OlderThan,
        NewerThan
    }

    public enum DateInterval
    {
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        /// <summary>
        /// DateTime sits beside the interval units in the same enum, so a single value picks either
        /// a unit or a fixed point in time.
        /// </summary>
        DateTime
    }

    public enum FileSizeExpression
    {
        LargerThan,
        SmallerThan
    }

    public enum FileSizeUnit
    {
        Bytes,
        KiloBytes,
        MegaBytes,
        GigaBytes
    }

    public enum FileTypeExpressions
    {
        Is,
        IsNot
    }

    public enum TextSearchExpressionType
    {
        Contains,
        DoesNotContain,
        Is,
        IsNot,
        IsNothing
    }

    public enum TextSearchType
    {
        Text,
        Variable
    }
}
