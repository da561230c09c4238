/*
 * Serializable pair of timestamps recorded for one file in ignore state.
 */
using System;

namespace FileJugglerCore.State
{
    [Serializable]
    public class IgnoreFileDates
    {
        public DateTime FileModificationDate { get; set; }
        public DateTime FileCreatedDate { get; set; }
    }
}
