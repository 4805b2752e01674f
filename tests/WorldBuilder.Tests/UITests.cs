using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder;
using WorldBuilder.UI;
using Xunit;

// UI infrastructure (issue 4): tables, as the pages build them and as the user clicks them.
[Collection("Player")]
public class UITests : IDisposable
{
	public UITests() => PlayerLoop.Reset();

	public void Dispose() => PlayerLoop.Reset();

	/// <summary>A shown document, as the scene's UIDocuments are (its panel sends the events).</summary>
	static VisualElement ShownRoot()
	{
		var go = new GameObject("Document");
		go.SetActive(false);
		go.AddComponent<UIDocument>().panelSettings = ScriptableObject.CreateInstance<PanelSettings>();
		go.SetActive(true);
		return go.GetComponent<UIDocument>().rootVisualElement;
	}

	static void Click(string element) => Assert.StartsWith("clicked", PlayerUICommands.Click(element));

	[Fact]
	public void Table_adds_rows_and_reports_the_selected_row()
	{
		IUITable table = new UITableFactory().CreateTable(ShownRoot(), new[] { "Name", "Size" }, new[] { 0, 50 }, selectability: IUITable.Selectability.Exclusive);
		table.Add(new[] { "Alpha", "1" }, "alpha");
		table.Add(new[] { "Beta", "2" }, "beta");
		Assert.Equal(2, table.LineCount);

		Click("Alpha");
		Assert.Equal(new[] { "alpha" }, table.GetAllSelectedDataAs<string>());
		Click("Beta");
		Assert.Equal(new[] { "beta" }, table.GetAllSelectedDataAs<string>());
		Click("Beta");
		Assert.Empty(table.GetAllSelectedDataAs<string>());
	}
}
