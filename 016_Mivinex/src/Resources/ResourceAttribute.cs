/*
 * Attribute for classes only that carries one path string, fixed when it is applied.
 */
using System;
using System.IO;

namespace Mivinex.Resources {
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceAttribute : Attribute {
        public ResourceAttribute(string path) {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
