/*
 * Finds dictionary words for two puzzles: words buildable from a set of letters, and words that
 * fit a row of slots with some positions fixed. Both searches scan one shared, sorted, lowercase
 * word list. That list is built once per process on first use by merging every readable word file
 * from known locations with a built-in fallback list. Input and slot letters are lowercased so
 * they compare directly with the list, and results are capped by maxResults.
 */
namespace Ralvavel.Notes.Core.Services;

public sealed class TextWordToolsService
{
    /// <summary>
    /// Built-in words, one per line, run through the same filter as file words, so an entry outside
    /// 2 to 15 letters or containing non-letters would be dropped. It is always merged in, so the
    /// shared list is never empty.
    /// </summary>
    private const string FallbackWords =
"""
able
about
above
accept
account
acid
acorn
across
action
actor
adapt
add
adder
admin
adopt
after
again
agent
agree
ahead
air
airplane
alert
align
alike
alive
allow
almost
alone
along
alpha
also
alter
amber
amount
ample
anchor
angel
angle
animal
answer
ant
apple
apply
april
apt
arch
area
argue
arise
arm
array
arrow
art
artist
ash
ask
asset
atlas
atom
attic
audio
author
auto
avail
avoid
awake
award
axis
azure
baker
ball
banana
band
bank
bar
bare
bark
base
basic
basket
batch
beach
bear
beat
beauty
bed
beef
been
before
begin
being
below
bench
berry
best
better
between
beyond
bird
birth
bit
black
blank
blend
block
blue
board
boat
body
bonus
book
boost
border
born
both
bottle
bottom
bound
bowl
box
brain
branch
brand
brass
brave
bread
break
brick
bridge
bright
bring
broad
brown
brush
build
bulk
burn
burst
bus
bush
button
buyer
cable
cache
cactus
cage
cake
call
calm
camel
camera
camp
can
canal
candle
candy
canvas
cap
cape
captain
carbon
card
care
cargo
carpet
carry
cart
case
cash
cat
catch
cause
cedar
cell
center
chain
chair
chalk
champ
change
chart
check
cheese
cherry
chest
chief
child
choice
choose
circle
city
class
clean
clear
clerk
click
cliff
climb
clock
close
cloud
club
clue
cluster
code
coffee
coin
cold
collect
color
column
combine
come
comet
common
company
compare
compile
complete
compute
console
constant
contact
cookie
copper
copy
corner
correct
cotton
could
count
course
cover
crane
create
credit
crew
crisp
crop
cross
crowd
crystal
cube
culture
cup
current
curve
custom
cycle
daily
dance
dark
data
dawn
dead
deal
debug
decal
decide
deck
deep
deer
define
degree
delta
demand
depth
desert
design
desk
detail
device
diagram
diamond
digital
dinner
direct
display
distance
diver
divide
dock
doctor
dog
dollar
domain
done
door
double
dove
down
draft
dragon
draw
dream
dress
drift
drive
drop
drum
duck
dust
each
eager
eagle
early
earn
earth
easel
east
easy
echo
edit
effect
effort
eight
either
elastic
elder
elect
elite
else
email
ember
emerge
empty
enable
engine
enjoy
enough
enter
entry
env
error
escape
event
ever
every
exact
example
excel
exit
extra
fabric
face
fact
fade
fair
faith
fall
false
family
fancy
farm
fast
favor
feature
fence
fetch
field
figure
file
filter
final
find
fine
finger
finish
fire
firm
first
fish
flag
flame
flat
fleet
flight
float
flock
floor
flow
flower
fluid
flush
fly
focus
folder
food
foot
force
forest
forget
format
found
frame
free
fresh
front
fruit
fuel
function
gain
game
garden
gate
gather
gear
gem
general
gift
giraffe
girl
give
glad
glass
globe
goat
gold
good
grace
grade
grain
grant
grape
graph
grass
great
green
grid
group
grow
guard
guess
guest
guide
guitar
gulf
gym
habit
half
hammer
hand
happy
harbor
hard
harm
harmony
hash
hatch
have
hazel
header
health
heart
heavy
hello
help
hero
hidden
high
hill
hint
hold
home
honor
hook
hope
horse
host
hotel
hour
house
hover
human
humid
idea
image
import
index
input
inside
inspect
install
intact
interest
into
invite
item
ivory
jacket
jaguar
jazz
join
joke
journal
judge
juice
jump
jungle
junior
keep
kernel
kettle
key
kind
king
kit
knee
knife
knock
known
label
ladder
lake
lamp
land
lane
large
laser
later
layer
learn
leave
ledger
left
legal
lemon
length
lesson
letter
level
lever
library
light
limit
linen
link
lion
list
little
live
load
local
lock
logic
logo
long
loop
lotus
loud
love
lower
lucky
lunar
lunch
magic
main
major
make
mango
manual
map
march
market
mask
match
material
matrix
matter
meadow
measure
media
member
memory
menu
merge
metal
meter
method
middle
might
mile
milk
mind
minor
mint
mixed
model
modern
module
money
monkey
month
moon
more
morning
mouse
move
much
music
must
name
near
need
nerve
nest
network
never
new
next
night
noise
normal
north
note
notice
number
oak
oasis
object
ocean
october
often
oil
olive
omega
once
one
onion
only
open
option
orange
orbit
order
organ
origin
other
output
over
owner
page
paint
panel
paper
param
parent
park
part
party
pass
patch
path
pattern
pause
peach
pear
pearl
people
pepper
perfect
petal
phase
phone
photo
piano
pick
picture
piece
pilot
pink
pipe
pixel
place
plain
plan
planet
plate
play
plaza
plug
plus
pocket
poem
point
polar
pond
pool
pop
popular
port
pose
position
possible
post
potato
power
press
price
print
prior
prism
private
prize
problem
process
product
profile
prompt
proof
proper
protect
public
pulse
purple
puzzle
quality
query
quick
quiet
rabbit
radar
radio
rail
rain
raise
random
range
rapid
ratio
react
ready
real
reason
record
red
reduce
refer
region
regex
remote
render
repair
repeat
replace
report
request
reset
resolve
result
return
review
rhythm
rich
right
ring
river
road
robot
rock
role
roof
room
root
rope
rose
round
route
royal
ruby
rule
runner
safe
sail
salad
sample
sand
scale
scan
scene
school
scope
score
scrabble
script
sea
search
season
seat
second
secure
seed
select
sensor
server
set
shadow
shape
share
sharp
sheet
shelf
shell
shift
shine
ship
shirt
shock
shoe
short
show
signal
silent
silver
simple
sine
single
site
size
sketch
skill
skin
sky
slate
sleep
slice
slide
slow
small
smart
smile
smoke
snake
snow
soap
socket
soft
solar
solid
solve
sound
south
space
spark
speak
special
speed
spell
spice
spider
spin
spirit
split
spoon
sport
spot
spring
square
stack
staff
stage
stamp
stand
star
start
state
static
status
steam
steel
stem
step
stick
still
stone
store
storm
story
straw
stream
street
string
strong
studio
style
submit
sugar
suite
summer
sun
super
supply
surface
swim
switch
system
table
tablet
tag
tail
take
talent
talk
target
task
teach
team
tech
test
text
thank
theme
there
thing
thread
three
through
thunder
ticket
time
timer
title
toast
today
token
tomato
tone
tool
torch
total
touch
tour
town
trace
track
trade
trail
train
transfer
trap
travel
tree
trend
trial
trigger
trim
truck
true
trust
truth
tulip
tune
tunnel
turn
twelve
twice
type
ultra
umber
under
union
unique
unit
until
update
upper
urban
usage
user
usual
valid
value
vector
velvet
vendor
verify
version
view
violet
visible
vision
visit
visual
vital
voice
volume
wait
wake
walk
wall
walnut
want
warm
water
wave
way
weaver
web
west
whale
white
whole
widget
width
wild
window
wing
winner
winter
wire
wish
within
wolf
wonder
wood
word
work
worker
world
write
writer
yard
yellow
yoga
young
zebra
zone
""";

    /// <summary>
    /// Static and lazy, so the file scan runs once on first use and every instance shares the
    /// result; Lazy's default mode lets only one thread run the loader.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<string>> DictionaryWords = new(LoadDictionaryWords);

    /// <summary>
    /// Returns words whose letter counts fit within the input's, so shorter words using only some
    /// of the letters qualify. Example: "Rat!" normalizes to "rat" with counts r1 a1 t1; "art"
    /// passes, "rat" itself is excluded, and "tart" fails the length check. Longest words come
    /// first, with ties in ordinal order, and a zero or negative maxResults yields an empty list
    /// through Take.
    /// </summary>
    public IReadOnlyList<string> FindAnagrams(string text, int maxResults = 500)
    {
        var normalizedLetters = NormalizeLetters(text);
        // Every list word has at least two letters, so shorter input can never match.
        if (normalizedLetters.Length < 2)
        {
            return [];
        }

        var availableCounts = CountLetters(normalizedLetters);

        // The length test is a cheap pre-filter, and CanBuildWord then counts each remaining
        // candidate's letters.
        return DictionaryWords.Value
            .Where(word => word.Length <= normalizedLetters.Length)
            .Where(word => !string.Equals(word, normalizedLetters, StringComparison.OrdinalIgnoreCase))
            .Where(word => CanBuildWord(word, availableCounts))
            .OrderByDescending(word => word.Length)
            .ThenBy(word => word, StringComparer.Ordinal)
            .Take(maxResults)
            .ToArray();
    }

    /// <summary>
    /// Each slot is one position: its first letter fixes that position, and a blank or letterless
    /// slot leaves it open. Words may be shorter than the row but must reach the last fixed
    /// position. Example: slots "c", "", "T", "" become c, open, t, open with the highest fixed
    /// index at 2, so words of length 3 or 4 with c first and t third match, such as "cat". Results
    /// run shortest first, then in ordinal order.
    /// </summary>
    public IReadOnlyList<string> FindScrabbleMatches(IReadOnlyList<string> slots, int maxResults = 500)
    {
        if (slots.Count == 0)
        {
            return [];
        }

        var normalizedSlots = slots
            .Select(slot => NormalizeSlot(slot))
            .ToArray();

        // The last fixed index sets the minimum word length used below.
        var highestRequiredIndex = -1;
        var hasConstraints = false;
        for (var index = 0; index < normalizedSlots.Length; index++)
        {
            if (normalizedSlots[index] is null)
            {
                continue;
            }

            hasConstraints = true;
            highestRequiredIndex = index;
        }

        // A row with no fixed letter would match every word up to its length, so it returns
        // nothing.
        if (!hasConstraints)
        {
            return [];
        }

        // A length above the last fixed index keeps every fixed slot inside the word, so
        // MatchesPattern never skips a constraint.
        return DictionaryWords.Value
            .Where(word => word.Length > highestRequiredIndex && word.Length <= normalizedSlots.Length)
            .Where(word => MatchesPattern(word, normalizedSlots))
            .OrderBy(word => word.Length)
            .ThenBy(word => word, StringComparer.Ordinal)
            .Take(maxResults)
            .ToArray();
    }

    /// <summary>
    /// Compares fixed slots with the word position by position, skipping open slots and positions
    /// past the word's end. Both sides are lowercase, so an exact char comparison is enough.
    /// </summary>
    private static bool MatchesPattern(string word, IReadOnlyList<char?> normalizedSlots)
    {
        for (var index = 0; index < normalizedSlots.Count && index < word.Length; index++)
        {
            var expected = normalizedSlots[index];
            if (expected is null)
            {
                continue;
            }

            if (word[index] != expected.Value)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Multiset check that every letter appears in the input at least as often as in the word.
    /// Example: "apple" needs p twice, so input letters "aple" fail while "appel" pass.
    /// </summary>
    private static bool CanBuildWord(string word, IReadOnlyDictionary<char, int> availableCounts)
    {
        var wordCounts = CountLetters(word);
        foreach (var entry in wordCounts)
        {
            if (!availableCounts.TryGetValue(entry.Key, out var available) || available < entry.Value)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// TryAdd inserts 1 for a new character and the indexer increments an existing one, so "apple"
    /// gives a1 p2 l1 e1.
    /// </summary>
    private static Dictionary<char, int> CountLetters(string value)
    {
        var counts = new Dictionary<char, int>();
        foreach (var letter in value)
        {
            if (!counts.TryAdd(letter, 1))
            {
                counts[letter]++;
            }
        }

        return counts;
    }

    /// <summary>
    /// Keeps only letters, lowercased with the invariant culture, and treats null as empty;
    /// "Tea-Pot 2" becomes "teapot".
    /// </summary>
    private static string NormalizeLetters(string text)
    {
        return new string((text ?? string.Empty)
            .Where(char.IsLetter)
            .Select(char.ToLowerInvariant)
            .ToArray());
    }

    /// <summary>
    /// Returns the slot's first letter, lowercased, or null for blank or letterless text; " 3b"
    /// gives 'b' and "AB" gives 'a'. FirstOrDefault yields '\0' when there is no letter, which
    /// becomes an open slot.
    /// </summary>
    private static char? NormalizeSlot(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var ch = text.FirstOrDefault(char.IsLetter);
        return ch == default ? null : char.ToLowerInvariant(ch);
    }

    /// <summary>
    /// Merges every existing candidate file and then the fallback list into an ordinal SortedSet,
    /// which drops duplicates and keeps the array sorted.
    /// </summary>
    private static IReadOnlyList<string> LoadDictionaryWords()
    {
        var words = new SortedSet<string>(StringComparer.Ordinal);

        foreach (var candidatePath in GetDictionaryCandidatePaths())
        {
            if (!File.Exists(candidatePath))
            {
                continue;
            }

            // A file that fails partway keeps the words already added, and the loop moves on to
            // the next path.
            try
            {
                var lines = File.ReadLines(candidatePath);
                foreach (var word in ParseDictionaryFile(lines))
                {
                    words.Add(word);
                }
            }
            catch
            {
            }
        }

        // Splitting on both '\r' and '\n' and removing empty entries handles either line ending.
        foreach (var word in ParseDictionaryFile(FallbackWords.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)))
        {
            words.Add(word);
        }

        return words.ToArray();
    }

    /// <summary>
    /// Lists paths relative to the app, then machine-wide and per-user data paths, then common Unix
    /// and macOS dictionary files. Every existing file is read, not just the first one found.
    /// </summary>
    private static IEnumerable<string> GetDictionaryCandidatePaths()
    {
        var appDirectory = AppContext.BaseDirectory;
        var machineData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        var localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        var candidatePaths = new[]
        {
            Path.Combine(appDirectory, "wordlists", "english-words.txt"),
            Path.Combine(appDirectory, "english-words.txt"),
            Path.Combine(machineData, "RalvavelUtilities", "wordlists", "english-words.txt"),
            Path.Combine(localData, "RalvavelUtilities", "wordlists", "english-words.txt"),
            "/usr/share/dict/words",
            "/usr/share/dict/web2",
            "/usr/dict/words",
            "/usr/share/hunspell/en_US.dic",
            "/usr/share/hunspell/en_GB.dic",
            "/Library/Spelling/en_US.dic",
            "/Library/Spelling/en_GB.dic"
        };

        // Case-insensitive Distinct drops repeated paths, so no file is read twice when locations
        // coincide.
        return candidatePaths.Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lazily yields normalized words from plain word lists or Hunspell .dic files. Example: the
    /// line "apple/SM" becomes "apple", while "Don't" and "e" are dropped.
    /// </summary>
    private static IEnumerable<string> ParseDictionaryFile(IEnumerable<string> lines)
    {
        var isFirstLine = true;

        foreach (var rawLine in lines)
        {
            var line = rawLine.Trim();
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Only the first non-blank line may be a Hunspell count header and is skipped if
            // numeric; later numbers fail the letter check.
            if (isFirstLine && int.TryParse(line, out _))
            {
                isFirstLine = false;
                continue;
            }

            isFirstLine = false;

            // Cuts off text after a slash, such as Hunspell affix flags.
            var slashIndex = line.IndexOf('/');
            if (slashIndex >= 0)
            {
                line = line[..slashIndex];
            }

            line = line.Trim().ToLowerInvariant();
            // Drops words outside 2 to 15 characters, which sets the two-letter floor that
            // FindAnagrams relies on.
            if (line.Length is < 2 or > 15)
            {
                continue;
            }

            // Digits, apostrophes and hyphens reject the whole word rather than being stripped.
            if (!line.All(char.IsLetter))
            {
                continue;
            }

            yield return line;
        }
    }
}
