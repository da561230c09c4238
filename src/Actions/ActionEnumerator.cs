/*
 * Builds, once at construction, a list of every non-abstract class that derives from Action in
 * Action's own assembly, then hands out that fixed list when enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FileJugglerCore.Actions
{
  public class ActionEnumerator : IEnumerable<System.Type>
  {
	private readonly List<System.Type> actionTypes = new List<System.Type>();

	public ActionEnumerator()
	{
	  // Types loaded or defined after construction never show up, because only this one snapshot
	  // is kept.
	  IEnumerable<System.Type> types = Assembly.GetAssembly(typeof(Action)).GetTypes()
		.Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Action)));
	  foreach (System.Type type in types)
	  {
		actionTypes.Add(type);
	  }
	}

	public IEnumerator<System.Type> GetEnumerator()
	{
	  return actionTypes.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
	  return GetEnumerator();
	}
  }
}
