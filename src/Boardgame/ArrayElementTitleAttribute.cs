/*
 * Property attribute that carries a variable name, set once through its constructor.
 */
namespace Boardgame
{
    using UnityEngine;

    public class ArrayElementTitleAttribute : PropertyAttribute
    {
        public string varName;
        public ArrayElementTitleAttribute(string elementTitleVar)
        {
            varName = elementTitleVar;
        }
    }
}
