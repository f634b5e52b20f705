/*
 * Yarn variable storage backed by the current save file. Each variable name is mapped by prefix to
 * a save data type and key, and existence checks, reads and writes go straight to
 * SaveFile.CurrentSave. The bulk get and set methods only log an error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class HUDDialogueVariables : VariableStorageBehaviour
	{
		private const string LocalPrefix = "$local_";
		private const string SaveDataPrefix = "$saveData_";

		/// <summary>
		/// Prefixes match case-insensitively. "$local_x" stays whole as a DialogueLocal key,
		/// "$saveData_flag" becomes the Generic key "flag", and "$met" stays whole as a Dialogue
		/// key.
		/// </summary>
		private static DataType GetDataType(string variableName, out string parsedVariable)
		{
			if (variableName.StartsWith(LocalPrefix, StringComparison.OrdinalIgnoreCase))
			{
				parsedVariable = variableName;
				return DataType.DialogueLocal;
			}
			if (variableName.StartsWith(SaveDataPrefix, StringComparison.OrdinalIgnoreCase))
			{
				parsedVariable = variableName.Remove(0, SaveDataPrefix.Length);
				return DataType.Generic;
			}
			parsedVariable = variableName;
			return DataType.Dialogue;
		}

		public override void Clear()
		{
			// Generic entries reached through the $saveData_ prefix are left in place.
			SaveFile.CurrentSave.DeleteAllGenericData(DataType.Dialogue);
			SaveFile.CurrentSave.DeleteAllGenericData(DataType.DialogueLocal);
		}
		public override bool Contains(string variableName)
		{
			var type = GetDataType(variableName, out string parsedVariable);
			return SaveFile.CurrentSave.HasKey(type, parsedVariable);
		}
		public override void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true)
		{
			Debug.LogError("You shouldn't be seeing this in the console. If you are let Sam K know.");
		}
		public override (Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools) GetAllVariables()
		{
			Debug.LogError("You shouldn't be seeing this in the console. If you are let Sam K know.");
			return (null, null, null);
		}
		public override void SetValue(string variableName, string stringValue)
		{
			var type = GetDataType(variableName, out string parsedVariable);
			SaveFile.CurrentSave.SetClass(type, parsedVariable, stringValue, true);
		}
		public override void SetValue(string variableName, float floatValue)
		{
			var type = GetDataType(variableName, out string parsedVariable);
			SaveFile.CurrentSave.SetStruct(type, parsedVariable, floatValue, true);
		}
		public override void SetValue(string variableName, bool boolValue)
		{
			var type = GetDataType(variableName, out string parsedVariable);
			SaveFile.CurrentSave.SetStruct(type, parsedVariable, boolValue, true);
		}
		/// <summary>
		/// Reads use the same mapping as writes, so "$SaveData_flag" and "$saveData_flag" both
		/// reach the Generic key "flag".
		/// </summary>
		public override bool TryGetValue<T>(string variableName, out T result)
		{
			var type = GetDataType(variableName, out string parsedVariable);
			return SaveFile.CurrentSave.TryGetValue(type, parsedVariable, out result);
		}
	}
}
