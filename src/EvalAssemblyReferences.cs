/*
 * Builds, once, a static read-only array of assemblies: this one, the core library, UnityEngine,
 * Boo, the UnityScript runtime and evaluator, and MouseLook's.
 */
using UnityEngine;

[System.Serializable]
class EvalAssemblyReferences
{
    public static readonly System.Reflection.Assembly[] Value = new[] {
	    System.Reflection.Assembly.GetExecutingAssembly(),
	    typeof(object).Assembly,
	    typeof(UnityEngine.Object).Assembly,
	    typeof(Boo.Lang.Hash).Assembly,
	    typeof(UnityScript.Lang.Array).Assembly,
	    typeof(UnityScript.Scripting.Evaluator).Assembly,
	    typeof(MouseLook).Assembly
    };
}
