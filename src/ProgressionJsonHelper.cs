/*
 * Turns server JSON into a list of T with Unity's JsonUtility, which cannot read a top-level
 * array, by wrapping arrays in an object with a single items field. Empty, whitespace or null
 * input and parse failures all yield an empty list rather than an exception.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ProgressionJsonHelper
{
    /// <summary>
    /// Convert api json into a typed List.
    /// </summary>
    public static List<T> FromJsonArray<T>(string json)
    {
        List<T> resultObjList = new List<T>();

        if (string.IsNullOrEmpty(json))
            return resultObjList;

        string tempJson = json.Trim();

        if (string.IsNullOrEmpty(tempJson) || tempJson.Equals("null", StringComparison.OrdinalIgnoreCase))
            return resultObjList;

        try
        {
            if (tempJson.StartsWith("["))
            {
                // Example: [{...},{...}] becomes {"items":[{...},{...}]}, and that key must match
                // the JsonArrayWrapper field name.
                JsonArrayWrapper<T> jsonArrayWrapper = JsonUtility.FromJson<JsonArrayWrapper<T>>("{\"items\":" + tempJson + "}");

                if (jsonArrayWrapper != null && jsonArrayWrapper.items != null)
                    return jsonArrayWrapper.items;

                return resultObjList;
            }

            // Keep compatibility if one day backend returns one nested object only.
            if (tempJson.StartsWith("{"))
            {
                T tempObj = JsonUtility.FromJson<T>(tempJson);

                if (tempObj != null)
                    resultObjList.Add(tempObj);

                return resultObjList;
            }
        }
        catch (Exception exception)
        {
            // Malformed JSON is logged and falls through to the empty list.
            Debug.LogWarning("Progression JSON parse failed: " + exception.Message);
        }

        // Input that starts with neither bracket, such as a bare number, also ends here with an
        // empty list.
        return resultObjList;
    }

    [Serializable]
    private class JsonArrayWrapper<T>
    {
        public List<T> items;
    }
}
