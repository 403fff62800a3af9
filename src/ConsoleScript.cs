using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the debug console components. A typed line names a [ConsoleCommand] method of a console
/// component on this object, followed by its arguments.
/// </summary>
public class ConsoleScript : MonoBehaviour
{
	public void Execute(string commandLine)
	{
		string[] words = commandLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}

		foreach (ConsoleScript console in GetComponents<ConsoleScript>())
		{
			foreach (MethodInfo method in console.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ConsoleCommandAttribute command = (ConsoleCommandAttribute)Attribute.GetCustomAttribute(method, typeof(ConsoleCommandAttribute));
				if (command != null && command.Name == words[0])
				{
					Invoke(console, method, words);
					return;
				}
			}
		}

		Print(string.Format("Unknown command '{0}'", words[0]), Color.red);
	}

	/// <summary>
	/// The words after the command are converted to the method's parameter types.
	/// </summary>
	private void Invoke(ConsoleScript console, MethodInfo method, string[] words)
	{
		ParameterInfo[] parameters = method.GetParameters();
		if (parameters.Length != words.Length - 1)
		{
			Print(string.Format("{0} takes {1} argument(s)", words[0], parameters.Length), Color.red);
			return;
		}

		object[] arguments = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; ++i)
		{
			Type type = parameters[i].ParameterType;
			try
			{
				arguments[i] = type.IsEnum ? Enum.Parse(type, words[i + 1], true) : Convert.ChangeType(words[i + 1], type, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				if (!(e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException))
				{
					throw;
				}
				Print(string.Format("{0}: '{1}' is not a valid {2}", words[0], words[i + 1], type.Name), Color.red);
				return;
			}
		}

		method.Invoke(console, arguments);
	}

	public void Print(string message, Color color)
	{
		Debug.Log(message);
	}
}
