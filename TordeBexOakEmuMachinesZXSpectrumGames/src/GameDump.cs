/*
 * Extends the emulator dump with a table of game properties. It loads the embedded GameDump.html
 * template and replaces {Body} with one row per public instance property marked IncludeInDump,
 * sorted by name. Each row holds the property name and its value's string form. A getter that
 * throws shows ERROR in its row instead of stopping the dump.
 */
using System.Reflection;
using System.Text;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public sealed class GameDump : Dump
{
    internal GameDump(Game game, Exception? exception = null)
        : base(game.Spectrum, exception) =>
        Game = game;

    public Game Game { get; }

    public override string Title => Game.Name + " Dump";

    /// <summary>
    /// Spaces are removed, so "Hungry Horace" gives "HungryHorace".
    /// </summary>
    public override string Filename => Game.Name.Replace(" ", "", StringComparison.Ordinal);

    protected override string BuildExtraData()
    {
        var gameDump = new StringBuilder(LoadTemplate());
        gameDump.Replace("{Body}", BuildPropertiesTableBody());
        return gameDump.ToString();
    }

    private string BuildPropertiesTableBody()
    {
        var propertiesTableBody = new StringBuilder();
        foreach (var property in Game.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetCustomAttribute<IncludeInDumpAttribute>() is not null).OrderBy(p => p.Name))
        {
            propertiesTableBody.AppendLine("<tr>");
            propertiesTableBody.AppendLine($"<th>{property.Name}</th>");
            // Exceptions are caught per property, so one failing getter only affects its own row.
            try
            {
                var propertyValue = property.GetValue(Game);
                propertiesTableBody.AppendLine($"<td>{propertyValue}</td>");
            }
            catch
            {
                propertiesTableBody.AppendLine("<td>&lt;ERROR&gt;</td>");
            }
            propertiesTableBody.AppendLine("</tr>");
        }

        return propertiesTableBody.ToString();
    }

    private static string LoadTemplate()
    {
        using var stream = typeof(GameDump).Assembly.GetManifestResourceStream(typeof(GameDump), "Resources.GameDump.html")!;
        using var streamReader = new StreamReader(stream);
        return streamReader.ReadToEnd();
    }
}
