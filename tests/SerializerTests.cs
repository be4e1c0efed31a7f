/*
 * Builds a SerializedToy by hand, with one aggregate of two blocks and two non-aggregable blocks,
 * writes it with a BinaryWriter, reads it back and writes it again. Equal bytes from both writes
 * show that load reads every field save writes, in the same order, and the field checks show
 * values survive.
 */
using System.IO;
using Xunit;

public class SerializerTests
{
    [Fact]
    public void SavedToyLoadsBackTheSame()
    {
        ToySerializer.SerializedToy toy = new ToySerializer.SerializedToy();
        ToySerializer.SerializedAggregate aggregate = new ToySerializer.SerializedAggregate();
        // Ids 0 to 3 are unique across the toy, and joints refer to them: the aggregate joins
        // block 3, the wheel joins block 0.
        aggregate.blocks.Add(new ToySerializer.SerializedAggregableBlock { position = Vector(0, -1, 0), rotation = Vector(270, 0, 0), type = 0, color = 5, id = 0 });
        aggregate.blocks.Add(new ToySerializer.SerializedAggregableBlock { position = Vector(1, -1, 0), rotation = Vector(0, 90, 0), type = 1, color = 9, id = 1 });
        aggregate.AddJointTo(3);
        toy.aggregates.Add(aggregate);
        // The force is stored as a vector of doubles; -40 on y is checked after loading.
        ToySerializer.SerializedNonAggregableBlock wheel = new ToySerializer.SerializedNonAggregableBlock { position = Vector(0, -1, -1), rotation = Vector(0, 180, 90), type = 2, color = 3, id = 2, force = Vector(0, -40, 0) };
        wheel.AddJointTo(0);
        toy.nonAggregableBlocks.Add(wheel);
        toy.nonAggregableBlocks.Add(new ToySerializer.SerializedNonAggregableBlock { position = Vector(0, 0, 0), rotation = Vector(0, 0, 0), type = 3, color = 14, id = 3, force = Vector(0, 40, 0) });

        MemoryStream stream = new MemoryStream();
        toy.save(new BinaryWriter(stream));
        ToySerializer.SerializedToy loaded = new ToySerializer.SerializedToy();
        loaded.load(new BinaryReader(new MemoryStream(stream.ToArray())));

        MemoryStream again = new MemoryStream();
        loaded.save(new BinaryWriter(again));
        // Comparing a second save with the first catches any field lost or misread by load.
        Assert.Equal(stream.ToArray(), again.ToArray());
        Assert.Equal(2, loaded.aggregates[0].blocks.Count);
        Assert.Equal(9, loaded.aggregates[0].blocks[1].color);
        Assert.Equal(new[] { 3 }, loaded.aggregates[0].joints);
        Assert.Equal(-40.0, loaded.nonAggregableBlocks[0].force.y);
        Assert.Equal(new[] { 0 }, loaded.nonAggregableBlocks[0].joints);
        Assert.Equal(3, loaded.nonAggregableBlocks[1].type);
    }

    private static ToySerializer.SerializedVector3 Vector(double x, double y, double z)
    {
        return new ToySerializer.SerializedVector3 { x = x, y = y, z = z };
    }
}
