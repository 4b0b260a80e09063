/*
 * Pairs a number of generations with its price in kopecks, describing one pack that can be bought.
 */
namespace Seltefen.Core.Models;

public sealed record AiPackOption(int Generations, int Kopecks);
