/*
 * Links a variable Guid to its resolved Variable and whether content is required.
 */
using System;

namespace FileJugglerCore.Variables
{
    public class VariableUsage
    {
        public Guid VariableId { get; set; }
        public bool ContentRequired { get; set; }

        public Variable Variable { get; set; }
    }
}
