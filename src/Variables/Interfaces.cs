using System;
using System.Collections.Generic;

namespace FileJugglerCore.Variables
{
    public enum VariableType
    {
        SystemCreated,
        UserCreatable,
        UserDefined
    }

    public enum TextExtractableResult
    {
        NotFound,
        Contains,
        Is
    }

    public enum RegexCaptureGroupUsage
    {
        UseCompleteMatch,
        UseFirstCaptureGroup
    }

    /// <summary>
    /// An action or condition that reads variables lists them here.
    /// </summary>
    public interface IUsesVariables
    {
        IEnumerable<VariableUsage> GetUsedVariables();
    }

    public interface IDateVariable
    {
        DateTime Date { get; }
    }

    /// <summary>
    /// A variable that can find itself in a text, used when a text condition searches for a
    /// variable.
    /// </summary>
    public interface ITextExtractable
    {
        TextExtractableResult ExtractFromText(string text);
    }
}
