// The engine's Component, not System.ComponentModel's, wherever a file imports both namespaces.
global using Component = Ixtarex.Engine.Component;
