// The host's part: starts the device stand-in (stubs/Android) with the app and hands it the console.
using System;
using System.Reflection;

return Android.Device.Device.Run(Assembly.Load("ValraLor.Droid"), Console.In, Console.Out);
