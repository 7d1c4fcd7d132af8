/*
 * Defines two int-backed enums, each with None as its zero default value.
 */
namespace Obroren.Base
{
    public enum RetentionPeriodEnum
    {
        None = 0,
        RetainForever = 1,
        RetainPeriodOfTime = 2
    }

    public enum RetentionStartAutomaticallyEnum
    {
        None = 0,
        BasedOnCreation = 1,
        BasedOnCutOff = 3
    }
}
