using System;

// "--sample-data DIR" writes the sample game data into DIR (to be used as MECH3_GAME_LOCATION) and exits.
if (args.Length == 2 && args[0] == "--sample-data") {
    SampleGame.Create(args[1]);
    return 0;
}
return PlayerHost.Run(Console.In, Console.Out);
