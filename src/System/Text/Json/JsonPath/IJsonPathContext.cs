/*
 * Declares the contracts a JSONPath evaluator works with: a context that selects nodes by
 * expression, a value system that inspects objects, arrays, primitives and members, and delegates
 * for evaluating scripts and collecting results.
 */
namespace System.Text.Json.JsonPath
{
	public interface IJsonPathContext
	{
		JsonPathNode[] SelectNodes(string expression);
	}

	public interface IJsonPathValueSystem
	{
		bool HasMember(object value, string member);

		object GetMemberValue(object value, string member);

		Collections.IEnumerable GetMembers(object value);

		bool IsObject(object value);

		bool IsArray(object value);

		bool IsPrimitive(object value);
	}

	public delegate object JsonPathScriptEvaluator(string script, object value, IJsonPathContext context);

	public delegate void JsonPathResultAccumulator(object value, string[] indicies);
}
