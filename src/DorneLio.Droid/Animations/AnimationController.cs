using System.Collections.Generic;

namespace DorneLio.Droid.Animations
{
    public class AnimationController
    {
        private List<ImageAnimation> imageAnimations;
        private int completeAnimations;

        public AnimationController()
        {
            this.imageAnimations = new List<ImageAnimation>();
            this.completeAnimations = 0;
        }

        /// <summary>
        /// Registers the animation controller to the animation, adding it to the queue
        /// </summary>
        /// <param name="imageAnimation">the image animation being regsitered</param>
        public void registerAnimation(ImageAnimation imageAnimation)
        {
            imageAnimations.Add(imageAnimation);
        }


        /// <summary>
        /// Starts the queue of animation.
        /// </summary>
        public void startAnimations()
        {
            // Each call advances every registered animation one step, so each one switches
            // direction.
            for(int i = 0; i < imageAnimations.Count; i++)
                imageAnimations[i].startNextAnimation();
        }

        /// <summary>
        /// Notifies the system that an animation has finished, 
        /// </summary>
        public void notifyAnimationFinished()
        {
            completeAnimations++;
            // The next round starts only after five end notifications, whatever number of
            // animations is registered.
            if(completeAnimations == 5)
            {
                // Reset before restarting so that ends from the new round count from zero.
                completeAnimations = 0;
                startAnimations();
            }
        }
        
    }
}
