/*
 * Tags a class with a string type id; derived classes do not inherit it.
 */
namespace PELSATIX.Urban.Core.Serialization;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class UrbanTypeIdAttribute(string id) : Attribute
{
    public string Id { get; } = id;
}
