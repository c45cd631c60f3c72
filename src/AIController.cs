// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIController : BaseController {}
