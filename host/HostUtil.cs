using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the Unity editor's inspector does for scene and prefab files: sets serialized fields by name.
/// </summary>
public static class HostUtil
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Sets a field (public or private, declared on the type or a base type) by name.</summary>
    public static T Set<T>(this T target, string field, object value) where T : class
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return target;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>Reads a field (public or private) by name.</summary>
    public static object Get(this object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
            if (info != null)
                return info.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A new inactive object under a parent, so fields can be set before Awake runs.</summary>
    public static GameObject Make(string name, Transform parent = null, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent, false);
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }

    /// <summary>A blank placeholder material (art is not shipped).</summary>
    public static Material Material(string name)
    {
        return new Material(Shader.Find("Standard")) { name = name };
    }
}
