/*
 * An asset type holding two boolean flags and no behavior.
 */
using UnityEngine;

public class TestScriptableObject : ScriptableObject {
		public bool reverse;
		public bool hasBlade;
}
