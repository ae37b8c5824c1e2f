// Joins the shared code and the game: each side uses the other's types without a using line.
global using TKara;
global using SharedClasses;
global using WinCondition = TKara.WinConditions;
