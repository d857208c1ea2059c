// Stands in for the core service: starts the loopback server (see CoreServiceHost).
CoreService.CoreServiceHost.Create(args).Run();
