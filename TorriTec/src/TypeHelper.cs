using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace TorriTec
{
    public static class TypeHelper
    {
        /// <summary>
        /// The page class of asm named name (short class name, e.g. "AddPageContent") in TorriTec or
        /// TorriTec.Views that can be made with a parameterless constructor; null if there is none.
        /// </summary>
        public static Type GetTypeByString(string name, Assembly asm)
        {
            if (string.IsNullOrWhiteSpace(name) || asm == null)
            {
                return null;
            }
            return asm.GetTypes().FirstOrDefault(t => t.Name == name.Trim()
                && (t.Namespace == "TorriTec" || t.Namespace == "TorriTec.Views")
                && typeof(Page).IsAssignableFrom(t)
                && !t.IsAbstract
                && t.GetConstructor(Type.EmptyTypes) != null);
        }
    }
}
