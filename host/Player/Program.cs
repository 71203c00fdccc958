using System;

return PlayerHost.Run(Console.In, Console.Out);
