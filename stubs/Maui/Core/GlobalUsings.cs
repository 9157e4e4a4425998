// Stand-in for the MAUI SDK's implicit global usings (headless, see README): the same set the app's csproj imports.
global using Microsoft.Maui;
global using Microsoft.Maui.ApplicationModel;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Devices;
global using Microsoft.Maui.Dispatching;
global using Microsoft.Maui.Graphics;
global using Microsoft.Maui.Networking;
global using Microsoft.Maui.Storage;
