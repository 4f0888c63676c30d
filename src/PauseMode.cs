/*
 * Two pause modes, numbered implicitly: match is 0, score is 1.
 */
namespace SuperBoplBattle;

public enum PauseMode
{
    match,
    score
}
