using System;
using System.Collections.Generic;

namespace Installer.Classes
{
    public class Constants
    {
        /// <summary>
        /// Process names of the product lines' programs, which must be closed before installing.
        /// </summary>
        public static readonly List<String> SISTEMAS_MELLEVIA = new List<String>()
        {
            "MelleviaPack",
            "MelleviaShop",
            "MelleviaImmobile",
            "MelleviaSpice",
            "Bimer"
        };
    }
}
