// The screens write easings as Easing.Back.EaseIn under a using of Ixtarex.Engine.UI.Animation,
// whose Easing is a namespace: the alias names it in every file.
global using Easing = Ixtarex.Engine.UI.Animation.Easing;
