/*
 * A Unity asset that holds an array of name and type string pairs; SetParameters stores the
 * caller's array reference in place of the old one.
 */
using UnityEngine;

[System.Serializable] public class Parameter
{
    [SerializeField] public string Name;
    [SerializeField] public string Type;
}

[System.Serializable]
public class AnimatorSettings : ScriptableObject
{

    [SerializeField] public Parameter[] Parameters;

    public void SetParameters(Parameter[] parameters)
    {
        Parameters = parameters;
    }
}
