// Stand-in for the UnityScript run-time evaluator (UnityScript.Scripting) for this project.
// The code is evaluated as C# script (not UnityScript) with Microsoft.CodeAnalysis.CSharp.Scripting,
// in this process, so it sees the live static state of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;

namespace UnityScript.Scripting
{
	public interface IEvaluationDomainProvider
	{
		EvaluationDomain GetEvaluationDomain();
		string[] GetImports();
		Assembly[] GetAssemblyReferences();
	}

	public class EvaluationDomain
	{
		public EvaluationDomain()
		{
		}
	}

	public class EvaluationContext
	{
		internal readonly IEvaluationDomainProvider provider;

		public EvaluationContext()
		{
		}

		public EvaluationContext(IEvaluationDomainProvider provider)
		{
			this.provider = provider;
		}
	}

	public class SimpleEvaluationDomainProvider : IEvaluationDomainProvider
	{
		private readonly string[] imports;
		private EvaluationDomain domain;

		public SimpleEvaluationDomainProvider(string[] imports)
		{
			this.imports = imports ?? new string[0];
		}

		public EvaluationDomain GetEvaluationDomain()
		{
			return domain ?? (domain = new EvaluationDomain());
		}

		public string[] GetImports()
		{
			return imports;
		}

		public virtual Assembly[] GetAssemblyReferences()
		{
			return new Assembly[0];
		}
	}

	public static class Evaluator
	{
		private sealed class Compiled
		{
			public Script<object> Script;
			public string Errors;
		}

		private static readonly object gate = new object();
		// Options per set of imports and references, and compiled scripts per options and code.
		private static readonly Dictionary<string, ScriptOptions> options = new Dictionary<string, ScriptOptions>();
		private static readonly Dictionary<string, Compiled> scripts = new Dictionary<string, Compiled>();

		/// <summary>
		/// Runs code as C# script and returns the value of its closing expression, or null when it
		/// ends in a statement or a void call. Errors are logged with Debug.Log and give null.
		/// </summary>
		public static object Eval(EvaluationContext context, string code)
		{
			try
			{
				Compiled compiled = Compile(context == null ? null : context.provider, code ?? string.Empty);
				if (compiled.Errors != null)
				{
					UnityEngine.Debug.Log("Eval: cannot compile: " + compiled.Errors + "\nCode: " + code);
					return null;
				}
				return compiled.Script.RunAsync().GetAwaiter().GetResult().ReturnValue;
			}
			catch (Exception e)
			{
				while ((e is AggregateException || e is TargetInvocationException) && e.InnerException != null)
					e = e.InnerException;
				UnityEngine.Debug.Log("Eval: " + e.GetType().Name + ": " + e.Message + "\nCode: " + code);
				return null;
			}
		}

		private static Compiled Compile(IEvaluationDomainProvider provider, string code)
		{
			string[] imports = provider == null ? new string[0] : provider.GetImports() ?? new string[0];
			Assembly[] references = provider == null ? new Assembly[0] : provider.GetAssemblyReferences() ?? new Assembly[0];
			references = references.Where(a => a != null && !a.IsDynamic && !string.IsNullOrEmpty(a.Location)).Distinct().ToArray();
			string optionsKey = string.Join(";", imports) + "|" + string.Join(";", references.Select(a => a.Location));
			string scriptKey = optionsKey + "|" + code;
			lock (gate)
			{
				Compiled compiled;
				if (scripts.TryGetValue(scriptKey, out compiled))
					return compiled;
				ScriptOptions scriptOptions;
				if (!options.TryGetValue(optionsKey, out scriptOptions))
				{
					scriptOptions = ScriptOptions.Default.AddReferences(references).AddImports(imports);
					options[optionsKey] = scriptOptions;
				}
				compiled = new Compiled();
				compiled.Script = CSharpScript.Create<object>(code, scriptOptions);
				Diagnostic[] errors = compiled.Script.Compile().Where(d => d.Severity == DiagnosticSeverity.Error).ToArray();
				if (errors.Length > 0)
					compiled.Errors = string.Join("; ", errors.Select(d => d.ToString()));
				scripts[scriptKey] = compiled;
				return compiled;
			}
		}
	}
}
