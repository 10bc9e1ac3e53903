/*
 * Checks that a MultiRendererFlipbook moves each added renderer's mesh UVs to the next cell of a
 * texture grid every frame, working on the renderer's own copy of the mesh. It also checks that
 * the steps wrap before the blank cells, scale by the material's tiling and leave hidden renderers
 * alone. MakeFlipbook keeps the object inactive while setting its fields, so its start-up code
 * sees them.
 */
using UnityEngine;
using Xunit;

public class MultiRendererFlipbookTests : EngineTest
{
    /// <summary>
    /// One quad shared by all the sprites; its UVs are expected to stay zero.
    /// </summary>
    private readonly Mesh m_quad = new Mesh { vertices = new Vector3[4], uv = new Vector2[4] };

    private static MultiRendererFlipbook MakeFlipbook(int initialCount)
    {
        GameObject go = new GameObject("flipbook");
        go.SetActive(false);
        MultiRendererFlipbook book = go.AddComponent<MultiRendererFlipbook>();
        book.m_bRandomizeStart = false;
        book.m_initialRendererCount = initialCount;
        go.SetActive(true);
        return book;
    }

    private MeshFilter AddSprite(MultiRendererFlipbook book, Vector2 tiling)
    {
        GameObject go = new GameObject("sprite");
        MeshFilter filter = go.AddComponent<MeshFilter>();
        filter.sharedMesh = m_quad;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTextureScale = tiling };
        book.AddRenderer(go.renderer);
        return filter;
    }

    [Fact]
    public void StepsEachRendererThroughTheGridCellsOnItsOwnMesh()
    {
        MultiRendererFlipbook book = MakeFlipbook(100);
        MeshFilter sprite = AddSprite(book, Vector2.one);
        EngineLoop.Frames(5);
        // After five frames the cell starts a quarter across and a quarter down, and each cell is
        // a quarter of the texture wide and high.
        Assert.Equal(new Vector2(0.25f, 0.25f), sprite.sharedMesh.uv[0]);
        Assert.Equal(new Vector2(0.5f, 0.5f), sprite.sharedMesh.uv[1]);
        Assert.Equal(new Vector2(0.5f, 0.25f), sprite.sharedMesh.uv[2]);
        Assert.Equal(new Vector2(0.25f, 0.5f), sprite.sharedMesh.uv[3]);
        Assert.Equal(Vector2.zero, m_quad.uv[0]);
    }

    [Fact]
    public void WrapsBeforeTheBlankCellsAndDividesByTheTiling()
    {
        MultiRendererFlipbook book = MakeFlipbook(100);
        book.m_numBlankFrames = 14;
        MeshFilter sprite = AddSprite(book, new Vector2(2f, 2f));
        EngineLoop.Frames(3);
        // With tiling 2 each cell shrinks to an eighth; the blank cells make the steps wrap early,
        // leaving the second cell of the first row after three frames.
        Assert.Equal(new Vector2(0.125f, 0f), sprite.sharedMesh.uv[0]);
        Assert.Equal(new Vector2(0.25f, 0.125f), sprite.sharedMesh.uv[1]);
    }

    [Fact]
    public void HiddenRenderersKeepTheirCellWhileTheListGrows()
    {
        MultiRendererFlipbook book = MakeFlipbook(1);
        MeshFilter shown = AddSprite(book, Vector2.one);
        MeshFilter hidden = AddSprite(book, Vector2.one);
        hidden.renderer.enabled = false;
        EngineLoop.Frames(2);
        Assert.Equal(new Vector2(0.5f, 0f), shown.sharedMesh.uv[0]);
        Assert.Equal(Vector2.zero, hidden.sharedMesh.uv[1]);
    }
}
