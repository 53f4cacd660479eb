namespace LittleAcornsXNA
{
    public class PlayerConstants
    {
        /// <summary>
        /// Speeds are in units per second and accelerations in units per second squared.
        /// </summary>
        public const float AccelerationSpeed = 2000.0f;
        public const float DecelerationSpeed = 2000.0f;
        public const float RopeAccelerationScale = 0.5f;
        public const float MaxSpeed = 400.0f;
        public const float PoisonedMaxSpeed = 150.0f;
        public const float DamageEffectDurationScale = 0.35f;
        public const float Gravity = 1650.0f;
        public const float SmallJumpGravity = 1000.0f;
        public const float GrapplingGravity = 2500.0f;
        /// <summary>
        /// Under normal gravity a full jump rises about 750^2/(2*1650), roughly 170 units.
        /// </summary>
        public const float JumpVelocity = 750.0f;
        public const float JumpOffEnemyVelocity = 600.0f;
        public const float MaxFallSpeed = 1000.0f;
        public const float JumpControlScale = 0.7f;
        public const float AirResistanceScale = 0.65f;
        public const float BackflipThreshold = 350.0f;
        
        /// <summary>
        /// How long the player moves faster and/or jumps higher, in seconds.
        /// </summary>
        public const float PowerUpDuration = 8.0f;
        /// <summary>
        /// How much faster the player moves.
        /// </summary>
        public const float SuperSpeedMultiplier = 1.5f;
        /// <summary>
        /// How much higher the player jumps.
        /// </summary>
        public const float SuperJumpMultiplier = 1.4f;

        /// <summary>
        /// This uses MaxGrappleLength even though that is declared below; C# constants are resolved
        /// by name, not by order, so 256 + 42 = 298.
        /// </summary>
        public const float MaxGrappleDist = MaxGrappleLength + 42;        // = 298
        public const float MaxGrappleLength = 256.0f;
        public const float MinGrappleLength = 128.0f;
        public const float MaxGrappleHeightAbove = 128.0f;
    }
}
