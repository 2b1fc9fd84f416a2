using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Extension helpers that write vectors, rotations and int lists as XML elements, and the matching
/// readers that turn those elements back into values.
/// </summary>
public static class XmlExtensions
{

    public static void AppendAttribute(this XmlElement thisElement, XmlDocument doc, string name, string value)
    {
        XmlAttribute a = doc.CreateAttribute(name);
        a.Value = value;
        thisElement.Attributes.Append(a);
    }

    /// <summary>
    /// Each component becomes an attribute named X, Y or Z. Values are written with the invariant
    /// culture's number format, and the readers below parse them with that same format.
    /// </summary>
    public static XmlElement ToXML(this Vector3 vector, XmlDocument doc, string elementName)
    {
        XmlElement vectorEle = doc.CreateElement(elementName);
        vectorEle.AppendAttribute(doc, "X", vector.x.ToString(CultureInfo.InvariantCulture));
        vectorEle.AppendAttribute(doc, "Y", vector.y.ToString(CultureInfo.InvariantCulture));
        vectorEle.AppendAttribute(doc, "Z", vector.z.ToString(CultureInfo.InvariantCulture));
        return vectorEle;
    }

    public static XmlElement ToXML(this Quaternion quat, XmlDocument doc, string elementName)
    {
        XmlElement quaternionEle = doc.CreateElement(elementName);
        quaternionEle.AppendAttribute(doc, "W", quat.w.ToString(CultureInfo.InvariantCulture));
        quaternionEle.AppendAttribute(doc, "X", quat.x.ToString(CultureInfo.InvariantCulture));
        quaternionEle.AppendAttribute(doc, "Y", quat.y.ToString(CultureInfo.InvariantCulture));
        quaternionEle.AppendAttribute(doc, "Z", quat.z.ToString(CultureInfo.InvariantCulture));
        return quaternionEle;
    }

    /// <summary>
    /// Each entry becomes an attribute named I0, I1 and so on, with no child elements, so an empty
    /// list gives an element with no attributes.
    /// </summary>
    public static XmlElement ToXML(this List<int> list, XmlDocument doc, string elementName)
    {
        //parent element of this list
        XmlElement listEle = doc.CreateElement(elementName);

        for (int i = 0; i < list.Count; i++)
        {
            //append each member of the list to the parent as attributes
            listEle.AppendAttribute(doc, "I" + i.ToString(), list[i].ToString(CultureInfo.InvariantCulture));
        }

        return listEle;

    }

    public static XmlElement ToXML(this List<Vector3> list, XmlDocument doc, string elementName)
    {
        //parent element of the list
        XmlElement listEle = doc.CreateElement(elementName);

        //for each vector in the list, convert it to a child node and add it to the parent node
        for (int i = 0; i < list.Count; i++)
        {
            // Children are named "Vector3", which is the only child name Vector3ListFromXML reads
            // back.
            XmlElement childEle = list[i].ToXML(doc, "Vector3");
            listEle.AppendChild(childEle);
        }

        return listEle;
    }

    /// <summary>
    /// Attributes other than W, X, Y and Z are ignored and a missing one stays 0, so an element
    /// with no attributes gives an all-zero quaternion rather than identity. A non-numeric value
    /// makes float.Parse throw.
    /// </summary>
    public static Quaternion QuaternionFromXML(XmlElement ele)
    {
        Quaternion quat = new Quaternion();

        //Evaluate each attribute of the given element and store the result in the quaternion
        foreach (XmlAttribute att in ele.Attributes)
        {
            if (att.Name == "W")
            {
                quat.w = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            else if (att.Name == "X")
            {
                quat.x = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            else if (att.Name == "Y")
            {
                quat.y = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            else if (att.Name == "Z")
            {
                quat.z = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
        }
        return quat;
    }

    /// <summary>
    /// Unknown attributes are ignored and missing components stay 0.
    /// </summary>
    public static Vector3 Vector3FromXml(XmlElement ele)
    {
        Vector3 v = new Vector3();

        //Evaluate each attribute of the given element and store the result in the vector
        foreach (XmlAttribute att in ele.Attributes)
        {
            if (att.Name == "X")
            {
                v.x = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            else if (att.Name == "Y")
            {
                v.y = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            else if (att.Name == "Z")
            {
                v.z = float.Parse(att.Value, CultureInfo.InvariantCulture);
            }
        }
        return v;
    }

    /// <summary>
    /// Every attribute is read in document order and its name is ignored. Entries therefore come
    /// back in the order they were written, and any extra attribute is parsed as an int too.
    /// </summary>
    public static List<int> IntListFromXML(XmlElement ele)
    {
        //create a list
        List<int> list = new List<int>();

        //get all the elements and store them in the list
        foreach (XmlAttribute att in ele.Attributes)
        {
            list.Add(int.Parse(att.Value, CultureInfo.InvariantCulture));
        }

        return list;
    }

    public static List<Vector3> Vector3ListFromXML(XmlElement ele)
    {
        //create a list
        List<Vector3> list = new List<Vector3>();

        //get all the elements and store them in the list
        foreach (XmlElement childEle in ele)
        {
            // Children with any name other than "Vector3" are skipped.
            switch (childEle.Name)
            {
                case "Vector3":
                    list.Add(Vector3FromXml(childEle));
                    break;
            }
        }
        return list;
    }

}
