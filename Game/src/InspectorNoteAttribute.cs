/*
 * Property attribute that holds a header and a text for a field's inspector drawer to read.
 */
using UnityEngine;

public class InspectorNoteAttribute : PropertyAttribute
{
    public string header;
    public string text;

    public InspectorNoteAttribute(string header, string text)
    {
        this.header = header;
        this.text = text;
    }
}
