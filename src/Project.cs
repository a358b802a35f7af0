/*
 * Holds a project's file name, its path and its input files. All three start empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace DCPUStation
{
    class Project
    {
        public String ProjectFileName;
        public String ProjectPath;
        public List<String> InputFiles;

        public Project()
        {
            ProjectFileName = "";
            ProjectPath = "";
            InputFiles = new List<string>();
        }
    }
}
