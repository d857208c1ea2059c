// TorsaRix namespaces that GarteZo files reach without a using of their own.
global using TorsaRix.Helpers;
