using System;
using System.Collections;
using UnityEngine;

public class CoroutineHandler : MonoBehaviour
{
    public static CoroutineHandler inst;

    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Posts the form to the url; the callback gets the reply and true, or the error and false.
    /// </summary>
    public static void DataConnection(WWWForm form, string url, Action<string, bool> callback)
    {
        inst.StartCoroutine(Post(form, url, callback));
    }

    static IEnumerator Post(WWWForm form, string url, Action<string, bool> callback)
    {
        using (WWW www = new WWW(url, form))
        {
            while (!www.isDone)
                yield return null;

            if (string.IsNullOrEmpty(www.error))
                callback(www.text, true);
            else
                callback(www.error, false);
        }
    }
}
