// Stand-in for the Homebrew inspector plug-in: the Foldout attribute, which groups fields in the inspector and here only marks them.
using System;
using UnityEngine;

namespace Homebrew
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class FoldoutAttribute : PropertyAttribute
    {
        public FoldoutAttribute(string name, bool foldEverything = false) { }
    }
}
