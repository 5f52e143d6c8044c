/*
 * Defines the payloads the plugin sends to the HTML UI. Message classes implement IMessageToUI and
 * expose a Type string that names the message kind. Plain records carry selection metrics, chart
 * series, study area totals and land use entries.
 */
using System.Collections.Generic;
using PELSATIX.Urban.RhinoPlugin.MCP_Bridge;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

public record BuildingSelectionMetrics(
	int Count,
	double BuiltUpArea,
	double FootprintArea,
	double Volume)
{
	/// <summary>
	/// Shared all-zero instance; because the record is immutable, one object can be reused wherever
	/// the zero case is needed.
	/// </summary>
	public static BuildingSelectionMetrics Empty { get; } = new(0, 0, 0, 0);
}

public class EmptyMessage : IMessageToUI
{
	public string Type => nameof(EmptyMessage);
}

public class ErrorMessage : IMessageToUI
{
	public ErrorMessage(
		string message)
	{
		Message = message;
	}

	/// <summary>
	/// Unlike the other messages, Type here is the literal "Error" rather than the class name, so
	/// the UI receives "Error" and not "ErrorMessage".
	/// </summary>
	public string Type => "Error";
	public string Message { get; }
}

public sealed class ExcelExportResultMessage : IMessageToUI
{
	public string Type => nameof(ExcelExportResultMessage);
	public string Status { get; }
	public string FilePath { get; }
	public string ErrorMessage { get; }

	/// <summary>
	/// Private, so instances come only from the three factories below. Each factory sets Status and
	/// leaves unused fields null: a path only on success, an error text only on failure, and
	/// neither on cancel.
	/// </summary>
	private ExcelExportResultMessage(
		string status,
		string filePath,
		string errorMessage)
	{
		Status = status;
		FilePath = filePath;
		ErrorMessage = errorMessage;
	}

	public static ExcelExportResultMessage Succeeded(
		string filePath)
	{
		return new ExcelExportResultMessage(
			status: "Succeeded",
			filePath: filePath,
			errorMessage: null
		);
	}

	public static ExcelExportResultMessage Cancelled()
	{
		return new ExcelExportResultMessage(
			status: "Cancelled",
			filePath: null,
			errorMessage: null
		);
	}

	public static ExcelExportResultMessage Failed(
		string errorMessage)
	{
		return new ExcelExportResultMessage(
			status: "Failed",
			filePath: null,
			errorMessage: errorMessage
		);
	}
}

public class InstallationIdMessage : IMessageToUI
{
	public InstallationIdMessage(
		string installationId)
	{
		InstallationId = installationId;
	}

	public string Type => nameof(InstallationIdMessage);
	public string InstallationId { get; }
}

public record ChartDataPoint(
	string Label,
	double Data,
	string Color);

public record StudyAreaDataForUI(
	string StudyName,
	List<ChartDataPoint> RoadLengthData,
	List<ChartDataPoint> RoadAreaData,
	List<ChartDataPoint> UrbanLandAreaData,
	List<ChartDataPoint> UrbanBuiltAreaData,
	double TotalArea,
	double TotalBuiltArea,
	double FAR,
	double LandCoverage);

public record LanduseInfo(
	string Name,
	string Color,
	string Id);
