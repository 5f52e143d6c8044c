/*
 * Declares the attribute that names and describes a bridge tool for listings and calls, plus an
 * immutable two-coordinate point record.
 */
using System;

namespace PELSATIX.Urban.RhinoPlugin.MCP_Bridge
{
    [AttributeUsage(AttributeTargets.Method)]
    internal class McpToolAttribute : Attribute
    {
        public McpToolAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }

    public readonly record struct Point2d(double X, double Y);

}
