/*
 * Bundles a tile map's width, height and byte tiles with the entities placed in a scene.
 */
namespace TwoDeeXNA
{
    public class SceneData
    {
        public int tileMapWidth;
        public int tileMapHeight;
        public byte[] tileMap;
        public SceneEntity[] levelEntities;
    }
}
