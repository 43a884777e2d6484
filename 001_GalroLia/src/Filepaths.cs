/*
 * Serializable wrapper that holds a list of path strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Filepaths {

    public List<string> files;
}
