/*
 * A player with no behaviour: Update and Dispose do nothing, so it only carries the name passed to
 * the base player.
 */
namespace BrariTro.Episode1.Controller.AI
{
    class DummyPlayer : APlayer
    {
        public DummyPlayer(string name)
            :base(name)
        {

        }
        public override void Update()
        {
            
        }

        public override void Dispose()
        {
            
        }
    }
}
