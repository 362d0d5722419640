namespace libEmal.Lexing.Buffer
{
    /// <summary>
    /// How much source is parsed before it runs: each top-level block, each module as it is
    /// loaded, or the input module with all it includes.
    /// </summary>
    public enum Mode
    {
        Block, Module, Full
    }
}
