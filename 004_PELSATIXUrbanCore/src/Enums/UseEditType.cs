/*
 * Kinds of change that can be made to the land use list.
 */
namespace PELSATIX.Urban.Core.Enums;

public enum UseEditType
{
    Add,
    Edit,
    Remove
}
