/*
 * Two callback types that take a string dictionary or a JSONObject, plus an optional object
 * defaulting to null.
 */
using System.Collections.Generic;

public delegate void PostDelegate(Dictionary<string, string> data,
                                  object obj = null);

public delegate void PostJDelegate(JSONObject jobj, 
                                  object obj = null);
