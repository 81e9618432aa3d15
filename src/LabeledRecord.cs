/*
 * Pairs a ProcessOptions.InfoRecord with a text label in two public fields.
 */
namespace Melratra
{
    internal class LabeledRecord
    {
        public ProcessOptions.InfoRecord Record;
        public string Label;
    }
}
