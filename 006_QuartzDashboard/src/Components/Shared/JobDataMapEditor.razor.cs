/*
 * Shows a Quartz JobDataMap as a key/type/value table, either read-only or editable.
 * OnParametersSet copies the map into a private list of entries through LoadEntries, and
 * DetermineType and FormatValue give each value a type label and text. In edit mode, every input,
 * select, add or remove handler changes that list and then calls ApplyToDataMap. ApplyToDataMap
 * rebuilds the passed-in DataMap in place, so the parent sees edits in its own map object without
 * any callback. Entries never changed keep their original object, while edited ones are re-parsed
 * from text by ParseValue.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Quartz.Dashboard.Components.Shared;

public class JobDataMapEditor : ComponentBase
{
    /// <summary>
    /// Shown in both modes when there is nothing to list; in edit mode the Add entry button still
    /// follows it.
    /// </summary>
    private const string EmptyMarkup = "<span class=\"qz-muted\">No JobDataMap entries.</span>";

    /// <summary>
    /// Working copy of the map, one row per entry in enumeration order; rendering and every handler
    /// address rows by their position in this list.
    /// </summary>
    private readonly List<JobDataMapEntry> _entries = [];
    /// <summary>
    /// The map the entries were last loaded from, compared by reference so that editable mode
    /// reloads only when the parent passes a different map object.
    /// </summary>
    private JobDataMap? _loadedFrom;

    /// <summary>
    /// Choices in the type select; these are the same labels that DetermineType produces and
    /// ParseValue recognises.
    /// </summary>
    private static readonly IReadOnlyList<string> TypeOptions = ["string", "int", "long", "double", "bool", "datetime"];

    [Parameter]
    public JobDataMap DataMap { get; set; } = null!;

    [Parameter]
    public bool ReadOnly { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-job-data-map-editor");

        if (ReadOnly)
        {
            // In this mode OnParametersSet reloads the entries each time parameters are set, so
            // the table reflects the map's current contents.
            if (DataMap is null || _entries.Count == 0)
            {
                builder.AddMarkupContent(2, EmptyMarkup);
            }
            else
            {
                builder.OpenElement(3, "table");
                builder.AddAttribute(4, "class", "qz-table");
                builder.AddMarkupContent(5, "<thead><tr><th>Key</th><th>Type</th><th>Value</th></tr></thead>");
                builder.OpenElement(6, "tbody");
                foreach (JobDataMapEntry entry in _entries)
                {
                    builder.OpenElement(7, "tr");

                    builder.OpenElement(8, "td");
                    builder.AddContent(9, entry.Key);
                    builder.CloseElement();

                    builder.OpenElement(10, "td");
                    builder.AddContent(11, entry.ValueType);
                    builder.CloseElement();

                    builder.OpenElement(12, "td");
                    builder.AddContent(13, entry.ValueText);
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (DataMap is not null)
        {
            // When there is no map this branch is skipped and only the empty wrapper div renders.
            if (_entries.Count == 0)
            {
                builder.AddMarkupContent(14, EmptyMarkup);
            }
            else
            {
                builder.OpenElement(15, "table");
                builder.AddAttribute(16, "class", "qz-table");
                builder.AddMarkupContent(17, "<thead><tr><th>Key</th><th>Type</th><th>Value</th><th></th></tr></thead>");
                builder.OpenElement(18, "tbody");
                for (int i = 0; i < _entries.Count; i++)
                {
                    // Copies the loop counter so each handler lambda captures its own row index;
                    // capturing i directly would give every row the value i has after the loop
                    // ends.
                    int index = i;
                    builder.OpenElement(19, "tr");

                    builder.OpenElement(20, "td");
                    builder.OpenElement(21, "input");
                    builder.AddAttribute(22, "class", "qz-input qz-job-data-key");
                    builder.AddAttribute(23, "value", _entries[index].Key);
                    builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => UpdateKey(index, args)));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(25, "td");
                    builder.OpenElement(26, "select");
                    builder.AddAttribute(27, "class", "qz-select qz-job-data-type");
                    builder.AddAttribute(28, "value", _entries[index].ValueType);
                    builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => UpdateType(index, args)));
                    // The select's value attribute picks the option that matches the entry's type
                    // label.
                    foreach (string option in TypeOptions)
                    {
                        builder.OpenElement(30, "option");
                        builder.AddAttribute(31, "value", option);
                        builder.AddContent(32, option);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(33, "td");
                    builder.OpenElement(34, "input");
                    builder.AddAttribute(35, "class", "qz-input qz-job-data-value");
                    builder.AddAttribute(36, "value", _entries[index].ValueText);
                    builder.AddAttribute(37, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => UpdateValue(index, args)));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(38, "td");
                    builder.OpenElement(39, "button");
                    builder.AddAttribute(40, "type", "button");
                    builder.AddAttribute(41, "class", "qz-button qz-button-danger");
                    builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveEntry(index)));
                    builder.AddContent(43, "Remove");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "qz-button qz-job-data-add");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddEntry));
            builder.AddContent(48, "Add entry");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Read-only mode reloads every time. Editable mode reloads only for a new map object, so a
        // parent re-render with the same map doesn't discard rows being edited, such as ones with
        // a blank key that ApplyToDataMap leaves out of the map.
        if (ReadOnly || !ReferenceEquals(_loadedFrom, DataMap))
        {
            _loadedFrom = DataMap;
            LoadEntries();
        }
    }

    private void LoadEntries()
    {
        // Cleared first so that a null map leaves no rows.
        _entries.Clear();

        if (DataMap is null)
        {
            return;
        }

        foreach (KeyValuePair<string, object> pair in DataMap)
        {
            string valueType = DetermineType(pair.Value);
            // OriginalValue keeps the exact object, so a float or decimal, labelled double, goes
            // back into the map unchanged unless its row is edited.
            _entries.Add(new JobDataMapEntry
            {
                Key = pair.Key,
                ValueType = valueType,
                ValueText = FormatValue(pair.Value),
                OriginalValue = pair.Value,
            });
        }
    }

    private static string DetermineType(object value)
    {
        // Unlisted types fall to string; float and decimal share the double label, and DateTime
        // and DateTimeOffset both use datetime.
        return value switch
        {
            int => "int",
            long => "long",
            double or float or decimal => "double",
            bool => "bool",
            DateTimeOffset or DateTime => "datetime",
            _ => "string",
        };
    }

    private static string FormatValue(object? value)
    {
        if (value is null)
        {
            return string.Empty;
        }

        // Dates use the round-trip O format in invariant culture so that ParseValue can read the
        // text back.
        if (value is DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
        }

        if (value is DateTime dateTime)
        {
            return dateTime.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
        }

        // Invariant culture keeps the decimal point, so 2.5 formats as 2.5 whatever the server
        // culture; a bool formats as True or False, which bool.TryParse reads back.
        return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
    }

    private void UpdateKey(int index, ChangeEventArgs args)
    {
        // Only the key changes and Edited stays as it was, so renaming an untouched entry keeps
        // its original value object.
        _entries[index].Key = args.Value?.ToString() ?? string.Empty;
        ApplyToDataMap();
    }

    private void UpdateType(int index, ChangeEventArgs args)
    {
        _entries[index].ValueType = args.Value?.ToString() ?? "string";
        // Marks the row so ApplyToDataMap re-parses its text under the new type instead of reusing
        // the original object.
        _entries[index].Edited = true;
        ApplyToDataMap();
    }

    private void UpdateValue(int index, ChangeEventArgs args)
    {
        _entries[index].ValueText = args.Value?.ToString() ?? string.Empty;
        _entries[index].Edited = true;
        ApplyToDataMap();
    }

    private void AddEntry()
    {
        // New rows start with a blank key, so ApplyToDataMap leaves them out of the map until a
        // key is typed.
        _entries.Add(new JobDataMapEntry { Key = string.Empty, ValueType = "string", ValueText = string.Empty, Edited = true });
        ApplyToDataMap();
    }

    private void RemoveEntry(int index)
    {
        // Casting to uint turns a negative index into a very large value, so one comparison
        // rejects both negative and past-the-end indexes.
        if ((uint)index >= (uint)_entries.Count)
        {
            return;
        }

        _entries.RemoveAt(index);
        ApplyToDataMap();
    }

    private void ApplyToDataMap()
    {
        if (ReadOnly || DataMap is null)
        {
            return;
        }

        // The map is emptied and rebuilt from the list on each change, which also drops keys that
        // were removed or renamed.
        DataMap.Clear();

        foreach (JobDataMapEntry entry in _entries)
        {
            // Blank or whitespace keys are skipped; if two rows share a key, the later row's value
            // overwrites the earlier one.
            if (!string.IsNullOrWhiteSpace(entry.Key))
            {
                DataMap[entry.Key] = entry.Edited ? ParseValue(entry.ValueType, entry.ValueText) : entry.OriginalValue;
            }
        }
    }

    private static object ParseValue(string valueType, string valueText)
    {
        // The label is trimmed and lowercased before comparing, so " Int " matches int.
        string type = valueType.Trim().ToLowerInvariant();
        // Each branch needs both a matching type and a successful parse. If the text doesn't
        // parse, such as 12a under int, control falls through and the raw text is stored as a
        // string.
        if (type == "int" && int.TryParse(valueText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int i))
        {
            return i;
        }

        if (type == "long" && long.TryParse(valueText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long l))
        {
            return l;
        }

        // Allows exponents and group separators, so 1,234.5 parses to 1234.5.
        if (type == "double" && double.TryParse(valueText, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double d))
        {
            return d;
        }

        if (type == "bool" && bool.TryParse(valueText, out bool b))
        {
            return b;
        }

        // AssumeUniversal reads text without an offset as UTC rather than as server local time.
        if (type == "datetime" && DateTimeOffset.TryParse(valueText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset date))
        {
            return date;
        }

        return valueText;
    }

    /// <summary>
    /// Mutable state for one row. OriginalValue is init-only and set only by LoadEntries, so added
    /// rows have none.
    /// </summary>
    private sealed class JobDataMapEntry
    {
        public string Key { get; set; } = string.Empty;
        public string ValueType { get; set; } = "string";
        public string ValueText { get; set; } = string.Empty;
        public object? OriginalValue { get; init; }
        public bool Edited { get; set; }
    }
}
