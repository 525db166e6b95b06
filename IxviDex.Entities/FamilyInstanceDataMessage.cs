/*
 * Extends the Revit pipe data message with a string id, a name and a numeric level id.
 */
using System;
using IxviDex.Abstractions;

namespace IxviDex.Entities
{
    [Serializable]
    public class FamilyInstanceDataMessage : RevitPipeDataMessage
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long LevelId { get; set; }
    }
}
