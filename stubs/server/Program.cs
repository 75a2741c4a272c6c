// Stand-in for the ValraLor web services: starts the server where --urls says.
ValraLor.Server.ServerApp.Build(args).Run();
