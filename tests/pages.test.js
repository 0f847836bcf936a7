const { test, before, after } = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const { setup, until } = require('./helper');

let t;
before(async () => t = await setup());
after(() => t.close());

const rows = page => page.$$eval('#PageManager tr', trs => trs.slice(1).map(tr => tr.querySelector('a').textContent));
const row = (page, face) => page.locator('#PageManager tr', { hasText: face });

test('open shows the stored pages, home and admin locked, the current page marked', async () => {
  t.pages('A', 'B');
  const page = await t.manager(await t.open('?page=B'));
  assert.deepStrictEqual(await rows(page), ['Home', 'Admin', 'Face A', 'Face B']);
  assert.match(await row(page, 'Face A').locator('a').getAttribute('href'), /master\.html\?page=A$/);
  for (const face of ['Home', 'Admin'])
    assert.strictEqual(await row(page, face).locator('.dragger div, input, div.del').count(), 0);
  assert.deepStrictEqual(await page.$$eval('.CurrentPage a', a => a.map(x => x.textContent)), ['Face B']);
  await page.evaluate(() => Pages.Ev(null));
  assert.strictEqual(await page.locator('#PageManager').count(), 1);
});

test('with no page list it opens empty, with no done or + button, and saves nothing', async () => {
  fs.rmSync(t.file('pg/gigs/Pages'));
  const page = await t.manager(await t.open(), '#PageManager .cancel');
  await page.keyboard.press('Enter');
  await page.waitForTimeout(300);
  assert.strictEqual(await page.locator('#PageManager tr, #PageManager .done, #PageManager .add').count(), 0);
  assert.ok(!fs.existsSync(t.file('pg/gigs/Pages')));
});

test('add asks a title and saves a page that is not public; an empty title adds nothing', async () => {
  t.pages('A');
  const page = await t.manager(await t.open());
  await page.keyboard.press('n');
  await page.fill('.Ask input', '');
  await page.keyboard.press('Enter');
  await page.click('#PageManager .add');
  await page.keyboard.type('New Page');
  await page.keyboard.press('Enter');
  await until(() => t.names().length === 4);
  assert.deepStrictEqual(t.read('pg/gigs/Pages').pages.New_Page, { Admin: false, Class: null, Face: 'New Page', Name: 'New_Page', Tests: null, Title: null, Visible: false });
  assert.deepStrictEqual(await rows(page), ['Home', 'Admin', 'Face A', 'New Page']);
});

test('dragging a row onto another moves it in front; onto home nothing changes', async () => {
  t.pages('A', 'B', 'C', 'D');
  const page = await t.manager(await t.open());
  const drag = async (from, to) => {
    const a = await row(page, from).locator('.dragger').boundingBox(), b = await row(page, to).boundingBox();
    await page.mouse.move(a.x + a.width / 2, a.y + a.height / 2);
    await page.mouse.down();
    await page.mouse.move(b.x + 20, b.y + b.height / 2, { steps: 10 });
    await page.mouse.up();
  };
  await drag('Face D', 'Home');
  await drag('Face C', 'Face B');
  await until(() => t.names()[3] === 'C');
  assert.deepStrictEqual(t.names(), ['home', 'admin', 'A', 'C', 'B', 'D']);
  assert.deepStrictEqual(await page.evaluate(() => Object.keys(ThemePages.pages.pages)), t.names());
});

test('the public checkbox saves Visible; shift-click on the handle toggles Admin', async () => {
  t.pages('A');
  const page = await t.manager(await t.open());
  await row(page, 'Face A').locator('input').click();
  await until(() => t.read('pg/gigs/Pages').pages.A.Visible);
  await row(page, 'Face A').locator('.dragger').click();
  await row(page, 'Face A').locator('.dragger').click({ modifiers: ['Shift'] });
  await until(() => t.read('pg/gigs/Pages').pages.A.Admin);
});

test('delete asks, keeps the page on Cancel, removes it and empties its folder on OK, asks not with Alt', async () => {
  t.pages('A', 'B');
  t.write('pg/gigs/A/gig', 'x');
  const page = await t.manager(await t.open());
  await row(page, 'Face A').locator('div.del').click();
  assert.match(await page.textContent('.Ask'), /Remove for sure\?/);
  await page.click('.Ask .cancel');
  await row(page, 'Face A').locator('div.del').click();
  await page.click('.Ask .ok');
  await until(() => t.names().length === 3 && fs.readdirSync(t.file('pg/gigs/A')).length === 0);
  await row(page, 'Face B').locator('div.del').click({ modifiers: ['Alt'] });
  await until(() => t.names().length === 2);
  assert.deepStrictEqual(await rows(page), ['Home', 'Admin']);
});

test('Enter saves, closes and reloads without the query', async () => {
  t.pages('A');
  const page = await t.manager(await t.open('?page=A'));
  await page.keyboard.press('Enter');
  await page.waitForURL(/master\.html$/);
  assert.ok(fs.existsSync(t.file('pg/gigs/Pages.bak')));
});

test('cancel, Esc and the glass close without saving, but not while a question is open', async () => {
  t.pages('A');
  const page = await t.manager(await t.open());
  await page.keyboard.press('n');
  await page.mouse.click(900, 600);
  await page.keyboard.press('Escape');
  assert.strictEqual(await page.locator('#PageManager').count(), 1);
  await page.click('.Ask .cancel');
  await page.keyboard.press('Escape');
  assert.strictEqual(await page.locator('#PageManager, .Glass').count(), 0);
  await t.manager(page);
  await page.mouse.click(900, 600);
  await t.manager(page);
  await page.click('#PageManager .cancel');
  assert.strictEqual(await page.locator('#PageManager, .Glass').count(), 0);
  assert.ok(!fs.existsSync(t.file('pg/gigs/Pages.bak')));
});

test('the panel opens centred near the top, and where it was dragged to after that', async () => {
  t.pages('A');
  const page = await t.manager(await t.open());
  let box = await page.locator('#PageManager').boundingBox();
  assert.ok(Math.abs(box.x + box.width / 2 - 640) < 2 && box.y < 160);
  const d = await page.locator('#PageManager .Dragger').boundingBox();
  await page.mouse.move(d.x + 10, d.y + 5);
  await page.mouse.down();
  await page.mouse.move(d.x + 110, d.y + 205, { steps: 5 });
  await page.mouse.up();
  await page.keyboard.press('Escape');
  await page.reload();
  await t.manager(page);
  const moved = await page.locator('#PageManager').boundingBox();
  assert.deepStrictEqual([Math.round(moved.x - box.x), Math.round(moved.y - box.y)], [100, 200]);
});
