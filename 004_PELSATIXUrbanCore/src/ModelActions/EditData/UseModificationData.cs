using System.Drawing;
using PELSATIX.Urban.Core.Enums;

namespace PELSATIX.Urban.Core.ModelActions.EditData;

/// <summary>
/// Data record for modifying an existing use or creating a new use in the UrbanModel.
/// </summary>
/// <param name="EditType">The type of edit operation (Create or Edit).</param>
/// <param name="Name">The name of the use.</param>
/// <param name="Color">The color associated with the use.</param>
/// <param name="Id">The unique identifier of the use.</param>
public record UseModificationData(
    UseEditType EditType,
    string Name,
    Color Color,
    Guid Id
) : IModelEditData;
