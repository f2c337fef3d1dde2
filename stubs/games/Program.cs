// Stand-in tool: writes the three stand-in game images (see the *Image.cs files) into the folder given, under the
// names the game classes look for: `dotnet run --project stubs/games -- DIR`. With DIR the temp folder, ManicMiner
// and Deathchase find theirs there instead of downloading; HungryHorace.z80 is the embedded resource's source.
using TordeBex.Oak.Stubs.Games;

File.WriteAllBytes(Path.Combine(args[0], ManicMinerImage.FileName), ManicMinerImage.Build());
File.WriteAllBytes(Path.Combine(args[0], HungryHoraceImage.FileName), HungryHoraceImage.Build());
File.WriteAllBytes(Path.Combine(args[0], DeathchaseImage.FileName), DeathchaseImage.Build());
